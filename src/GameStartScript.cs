/*
 * Runs the title screen. It plays a random clip from the list, loads the saved win and loss totals
 * into the static counters that the end scene later raises, and opens and closes the help view and
 * the friend-match panel. FriendStart stores the typed text in the static Password and sets
 * isPassword. After the battle scene loads, OnlineScript reads these to join or create a room with
 * that name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameStartScript : MonoBehaviour
{
    public Text WinCountText;
    public Text LoseCountText;
    public static int WinCount;
    public static int LoseCount;

    [SerializeField] public AudioClip[] Clip;//かたまり
    public AudioClip YesSound;
    AudioSource AudioSource;

    public GameObject ScrollView;
    public InputField InputField;
    public static string Password;
    public static bool isPassword;
    public GameObject Panel;

    public GameObject WarningText;
    void Start()
    {
        AudioSource = gameObject.GetComponent<AudioSource>();

        // With int arguments the upper bound is excluded, so the index falls between 0 and Length
        // - 1.
        int ClipIndex = Random.Range(0, Clip.Length);
        AudioSource.clip = Clip[ClipIndex];
        AudioSource.Play();

        WinCount = PlayerPrefs.GetInt("WinCount",0);
        LoseCount = PlayerPrefs.GetInt("LoseCount",0);
        WinCountText.text = WinCount.ToString();
        LoseCountText.text = LoseCount.ToString();

        InputField = InputField.GetComponent<InputField>();

    }

    public void GameStart()
    {
        AudioSource.PlayOneShot(YesSound, 1f);
        SceneManager.LoadScene("BattleScene");
    }

    public void HowToPlay()
    {
        ScrollView.SetActive(true);
    }

    public void Back()
    {
        ScrollView.SetActive(false);
    }

    public void FriendStartWindowOpen()
    {
        Panel.SetActive(true);
    }

    public void FriendStartWindowClose()
    {
        WarningText.SetActive(false);
        Panel.SetActive(false);
    }

    public void FriendStart()
    {
        Password = InputField.text;
        // An empty entry only shows the warning and stays on this screen. isPassword is left
        // unchanged, so random matchmaking still applies.
        if (Password == "")
        {
            WarningText.SetActive(true);
            return;
        }
        isPassword = true;
        WarningText.SetActive(false);
        AudioSource.PlayOneShot(YesSound, 1f);
        SceneManager.LoadScene("BattleScene");
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
