using UnityEngine;

/// <summary>
/// Projectile spawned over the network by StickManController; it flies along its own right axis, and
/// the owner's copy scores a hit on touching an "Enemy".
/// </summary>
public class AttackEffectController : MonoBehaviour
{
    public AudioClip SkillAttackSound;
    AudioSource AudioSource;

    PhotonView _PhotonViewControl;//PhotonViewコンポーネント

    public GameObject GameObject;
    public GameJudgeScript GJ;
    public GameObject GJS;

    public GameObject TechBar;//試作型

    public PhotonView myPhotonView;
    public GameObject Effect;
    void Start()
    {
        AudioSource = gameObject.GetComponent<AudioSource>();

        // Removes the projectile after 2 seconds even if it never touches anything.
        Destroy(gameObject, 2);
        GameObject = GameObject.Find("OnlineScript");
        _PhotonViewControl = GetComponent<PhotonView>();

        GJS = GameObject.Find("GameJudge");
        GJ = GJS.GetComponent<GameJudgeScript>();
    }

    // Update is called once per frame
    void Update()
    {

        // The spawn rotation turns 180 degrees about Y when facing left, so transform.right
        // already points the way the shooter faces.
        transform.position += transform.right * speed * Time.deltaTime;
        
    }

    float speed = 8.0f;

    // オブジェクト同士が衝突したら
    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.tag == "Enemy" && _PhotonViewControl.isMine)
        {
            AudioSource.clip = SkillAttackSound;
            AudioSource.PlayClipAtPoint(AudioSource.clip, transform.position);

            Instantiate(Effect, transform.position, transform.rotation);

            // The shared static counter is raised before sending, so the RPC carries the new
            // total.
            GameJudgeScript.MyHitCount += 1;

            Send_ToOthers();
            PhotonNetwork.Destroy(gameObject);

        }
    }

    public void Send_ToOthers()
    {
        // Sends the whole total rather than +1, so the other side overwrites EnemyHitCount and a
        // repeated message cannot count twice.
        _PhotonViewControl.RPC("SendFunc", PhotonTargets.Others, GameJudgeScript.MyHitCount);//その他ならば
                                                                                             //Othersはローカルプレイヤー以外って意味
    }

    [PunRPC]
    void SendFunc(int SendedData)
    {
        GameJudgeScript.EnemyHitCount = SendedData;
        AudioSource.clip = SkillAttackSound;
        AudioSource.PlayClipAtPoint(AudioSource.clip, transform.position);
    }

}
