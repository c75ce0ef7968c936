/*
 * Settles a finished match when the end scene starts. It compares the two static hit counters kept
 * by GameJudgeScript, shows the win or lose banner with its music, and raises the saved win or
 * loss tally. It then zeroes both counters and leaves the Photon session. The two button handlers
 * either reload the battle scene or clear the friend-room password and return to the title scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndSceneScript : MonoBehaviour
{
    
    public GameObject YouWin;
    public GameObject YouLose;
    AudioSource AudioSource;
    public AudioClip WinBGM;
    public AudioClip LoseBGM;

    public AudioClip YesSound;
    public AudioClip NoSound;
    // Start is called before the first frame update
    void Start()
    {
        AudioSource = gameObject.GetComponent<AudioSource>();

        // Both comparisons are strict, so on a tie neither block runs: no banner, no music and no
        // tally change.
        if (GameJudgeScript.MyHitCount > GameJudgeScript.EnemyHitCount)
        {
            YouWin.SetActive(true);
            AudioSource.clip = WinBGM;
            AudioSource.Play();
            GameStartScript.WinCount += 1;
            PlayerPrefs.SetInt("WinCount", GameStartScript.WinCount);
            PlayerPrefs.Save();
        }

        if (GameJudgeScript.EnemyHitCount > GameJudgeScript.MyHitCount)
        {
            YouLose.SetActive(true);
            AudioSource.clip = LoseBGM;
            AudioSource.Play();
            GameStartScript.LoseCount += 1;
            PlayerPrefs.SetInt("LoseCount", GameStartScript.LoseCount);
            PlayerPrefs.Save();
        }

        // The counters are static and survive scene loads, so without this reset the next match
        // would start with these scores.
        GameJudgeScript.MyHitCount = 0;
        GameJudgeScript.EnemyHitCount = 0;

        PhotonNetwork.Disconnect();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void TryAgaing()
    {
        AudioSource.PlayOneShot(YesSound);
        SceneManager.LoadScene("BattleScene");
    }

    public void GameOver()
    {
        AudioSource.PlayOneShot(NoSound);
        GameStartScript.Password = "";
        GameStartScript.isPassword = false;
        SceneManager.LoadScene("TitleScene");
    }
}
