/*
 * Melee hit box on a networked player. Pressing Fire2 enables its collider, and releasing it
 * disables the collider and starts a one-second cooldown counted in Update. When the owner's
 * collider touches an object tagged Enemy, it plays a sound, spawns the effect and raises the
 * local hit count. It then sends the new total by RPC to the other client, whose copy stores it as
 * EnemyHitCount.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class RedHitBoxController : MonoBehaviour
{
    public AudioClip NormalSound;
    AudioSource AudioSource;

    public BoxCollider2D collider;

    PhotonView _PhotonViewControl;//PhotonViewコンポーネント
    public GameJudgeScript GJ;
    public GameObject GJS;

    float lapseTime;//経過時間
    int HitCount;
    bool isAttackable = true;

    public PhotonView myPhotonView;
    public GameObject Effect;
    // Start is called before the first frame update
    void Start()
    {
        AudioSource = gameObject.GetComponent<AudioSource>();
        collider.enabled = false;

        _PhotonViewControl = GetComponent<PhotonView>();

        GJS = GameObject.Find("GameJudge");
        GJ = GJS.GetComponent<GameJudgeScript>();

        myPhotonView = GetComponent<PhotonView>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!isAttackable)
        {
            lapseTime += Time.deltaTime;
            if (lapseTime >= 1.0f)
            {
                isAttackable = true;
                lapseTime = 0;
            }
        }

        // Only the owning client can open the hit box, and only outside the cooldown.
        if (CrossPlatformInputManager.GetButtonDown("Fire2") && isAttackable && myPhotonView.isMine)
        {
            collider.enabled = true;
        }

        if (CrossPlatformInputManager.GetButtonUp("Fire2"))
        {
            collider.enabled = false;


            if (isAttackable)
            {
                isAttackable = false;
            }
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (myPhotonView.isMine)
        {
            if (col.gameObject.tag == "Enemy")
            {
                AudioSource.PlayOneShot(NormalSound);
                // The RPC carries the running total, not an increment, so the receiver overwrites
                // its counter. For example, a third hit sends 3, and the other side then shows 3
                // for the enemy.
                GameJudgeScript.MyHitCount += 1;
                Send_ToOthers();

                // The effect is spawned as a child of the hit box, so it moves with the player.
                Instantiate(Effect, transform);
            }
        }
    }

    public void Send_ToOthers()
    {
        _PhotonViewControl.RPC("SendFunc", PhotonTargets.Others, GameJudgeScript.MyHitCount);//その他ならば
                                                                                             //Othersはローカルプレイヤー以外って意味
    }

    [PunRPC]
    void SendFunc(int SendedData)
    {
        GameJudgeScript.EnemyHitCount = SendedData;
        AudioSource.PlayOneShot(NormalSound);

        Instantiate(Effect, transform);
    }
}
