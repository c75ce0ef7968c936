/*
 * Controls the networked stick figure; only the owning client reads input. The owner moves it
 * sideways, turns it to face the last direction, jumps once until landing, squats and attacks.
 * Fire1 network-spawns a projectile and starts a ten-second charge. Fire2 plays the melee
 * animation and starts a one-second cooldown, while a separate hit box scores the melee hit. Both
 * cooldowns show as the fill of two UI images found by name. Touching the ground or the enemy
 * resets the jump.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

public class StickManController : MonoBehaviour
{
    PhotonView _PhotonViewControl;//PhotonViewコンポーネント

    [SerializeField]
    float timeScale = 0.1f;//世界がゆっくり動く割合について設定(0に近いほど遅く)
    [SerializeField]
    float slowTime = 1.0f;//スローモーションになっている時間を設定
    float elapsedTime;//経過時間の計算用

    bool isSlowDown;
    Vector2 hitpower = new Vector2(-30.0f, 0);

    Animator Animator;
    Rigidbody2D Rigidbody;
    public AudioClip JumpSound;
    public AudioClip RunSound;
    public AudioClip LandingSound;
    public AudioClip MaxRunSound;
    AudioSource AudioSource;

    public GameObject Effect;

    float speed = 8;
    float speed_air = 7;
    float speed_normal = 8;
    float JumpPower = 10;

    /// <summary>
    /// Starting at 1 fills the normal bar and allows melee at spawn. The fill is lapseTime / 1, so
    /// 0.5 seconds into the cooldown the bar is half full.
    /// </summary>
    float lapseTime = 1;//攻撃したら一秒くらい待ってほしいっ
    /// <summary>
    /// The fill is TechLapseTime / 10, so 4 seconds into the charge the bar shows 0.4. Starting at
    /// 10 makes the bar full at spawn.
    /// </summary>
    float TechLapseTime = 10;//必殺技のチャージタイム
    float NormalBarAmount = 1f;
    float TechBarAmount = 1f;

    bool TechniqueIsAttackable = true;
    bool isAttackable = true;

    /// <summary>
    /// 0 means facing right and 1 facing left. The value also chooses the projectile's spawn side
    /// and rotation.
    /// </summary>
    int RLstate;//向いている方向

    PhotonView myPhotonView;

    public GameObject Itsyou;

    /// <summary>
    /// Set to "yes" while squatting, which blocks sideways movement.
    /// </summary>
    string SquatState = "no";
    bool NormalWalk;
    bool MaxWalk;

    int JumpCount;

    GameObject TechBar;
    GameObject NormalBar;

    public AudioClip DamageSound;
    // Start is called before the first frame update
    void Start()
    {
        AudioSource = gameObject.GetComponent<AudioSource>();

        Animator = gameObject.GetComponent<Animator>();
        Rigidbody = gameObject.GetComponent<Rigidbody2D>();
        myPhotonView = GetComponent<PhotonView>();
        // Unscaled time keeps animations running while Time.timeScale is zero during the countdown
        // and the end freeze.
        Animator.updateMode = AnimatorUpdateMode.UnscaledTime;//これ入れないとポーズが出来ない



        TechBar = GameObject.Find("TechBar");
        NormalBar = GameObject.Find("NormalBar");
        if (myPhotonView.isMine)
        {
            Itsyou.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        float move = CrossPlatformInputManager.GetAxis("Horizontal");
        float jump = CrossPlatformInputManager.GetAxis("Vertical");

        if (myPhotonView.isMine)
        {
            TechBarAmount = TechLapseTime / 10;
            TechBar.GetComponent<Image>().fillAmount = TechBarAmount;
            NormalBarAmount = lapseTime / 1;
            NormalBar.GetComponent<Image>().fillAmount = NormalBarAmount;

            if (move > 0 && SquatState == "no")
            {
                // Movement is skipped while the attack animation plays, so the figure stands still
                // during an attack.
                if (!Animator.GetCurrentAnimatorStateInfo(0).IsName("StickManAttack"))
                {
                    RLstate = 0;
                    this.transform.position += new Vector3(move * speed * Time.deltaTime, 0, 0);
                    Animator.SetBool("Walk", true);
                }
            }

            // A partial tilt starts the run sound when nothing is playing. A full tilt then plays
            // the faster clip once, because NormalWalk is cleared until the next partial tilt. At
            // zero tilt the sound is stopped again below.
            if(move > -1f && move < 1f && !AudioSource.isPlaying)
            {
                AudioSource.PlayOneShot(RunSound);
                NormalWalk = true;
            }
            if (move == 1f || move == -1f)
            {
                if (NormalWalk)
                {
                    AudioSource.PlayOneShot(MaxRunSound);
                    NormalWalk = false;
                }
            }
            if (move == 0)
            {
                Animator.SetBool("Walk", false);
                AudioSource.Stop();
            }

            if (move < 0 && SquatState == "no")
            {
                if (!Animator.GetCurrentAnimatorStateInfo(0).IsName("StickManAttack"))
                {
                    RLstate = 1;
                    this.transform.position += new Vector3(move * speed * Time.deltaTime, 0, 0);
                    Animator.SetBool("Walk", true);
                }
            }
            if (RLstate == 1)
            {
                this.transform.rotation = Quaternion.Euler(0, 180, 0);
            }
            else
            {
                this.transform.rotation = Quaternion.identity;
            }

            // JumpCount stays at 1 until OnCollisionEnter2D resets it, which rules out a second
            // jump in the air. Air speed 7 replaces ground speed 8 until landing.
            if (jump > 0.8 && JumpCount == 0)
            {
                Rigidbody.velocity = new Vector3(0, JumpPower, 0);
                speed = speed_air;
                Animator.SetBool("Jump", true);
                JumpCount += 1;
                AudioSource.Stop();
                AudioSource.PlayOneShot(JumpSound);
            }

            if (jump <= -0.8)
            {
                Animator.SetBool("Jump", true);
                SquatState = "yes";
                AudioSource.Stop();
            }
            // The squat is only released while grounded, so in mid-air the Jump flag stays set.
            if (jump > -0.8 && jump < 1 && JumpCount == 0)
            {
                Animator.SetBool("Jump", false);
                SquatState = "no";
            }

            if (CrossPlatformInputManager.GetButtonDown("Fire1") && TechniqueIsAttackable)
            {
                TechLapseTime = 0;
                Vector3 EffectPos = transform.position;
                // The projectile appears one unit ahead on the facing side and one unit up. Its
                // rotation is 0 or 180 degrees about Y, so its right axis points the way the
                // figure faces.
                if (RLstate == 0)
                {
                    EffectPos.x += 1f;
                }
                else
                {
                    EffectPos.x -= 1f;
                }
                EffectPos.y += 1f;
                Animator.SetBool("Attack", true);
                PhotonNetwork.Instantiate("AttackEffect", EffectPos, Quaternion.AngleAxis(180 * RLstate, Vector3.up), 0);
            }

            if (CrossPlatformInputManager.GetButtonUp("Fire1"))
            {
                Animator.SetBool("Attack", false);

                // TechLapseTime was zeroed on press but only grows once this flag is cleared on
                // release. The bar therefore stays empty while the button is held.
                if (TechniqueIsAttackable)
                {
                    TechniqueIsAttackable = false;
                }
            }

            if (CrossPlatformInputManager.GetButtonUp("Fire2"))
            {
                Animator.SetBool("Attack", false);

                if (isAttackable)
                {
                    isAttackable = false;
                    lapseTime = 0;
                }
            }

            if (isAttackable)
            {
                if (CrossPlatformInputManager.GetButtonDown("Fire2"))
                {
                    Animator.SetBool("Attack", true);
                }
            }

            if (!TechniqueIsAttackable)
            {
                TechLapseTime += Time.deltaTime;
                if(TechLapseTime >= 10.0f)
                {
                    TechniqueIsAttackable = true;
                }
            }

            if (!isAttackable)
            {
                lapseTime += Time.deltaTime;
                if(lapseTime >= 1.0f)
                {
                    isAttackable = true;
                }
            }
        }
    }
    


    void SoundEffect()//アニメーションから参照
    {

    }

    void Animation()//アニメーションから参照用
    {

    }

    void Move()
    {

    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (myPhotonView.isMine)
        {
            if (col.gameObject.tag == "Plane" || col.gameObject.tag == "Enemy")
            {
                // Touching the ground or the enemy ends the air state, allowing a new jump and
                // restoring ground speed.
                JumpCount = 0;
                speed = speed_normal;
                AudioSource.PlayOneShot(LandingSound);
            }
        }
    }
}
