/*
 * Drives the in-battle scoreboard from static hit counters that the hit boxes and projectiles
 * increase. Each frame it copies both counts into the UI. Once either side reaches four, it
 * switches to the ending music. At five, with one side ahead, it freezes time and loads the end
 * scene after one real-time second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameJudgeScript : MonoBehaviour
{
    public Text MyHitCountText;
    public Text EnemyHitCountText;
    public static int MyHitCount;
    public static int EnemyHitCount;

    AudioSource AudioSource;
    public AudioClip NormalBGM;
    public AudioClip EndingBGM;

    bool Ending = true;

    Animator Animator;
    // Start is called before the first frame update
    void Start()
    {
        Animator = gameObject.GetComponent<Animator>();
        AudioSource = gameObject.GetComponent<AudioSource>();

        // Time.timeScale persists across scene loads and is set to zero by the end-of-match
        // freeze, so it is restored here.
        Time.timeScale = 1;

        AudioSource.clip = NormalBGM;
        AudioSource.Play();
    }

    // Update is called once per frame
    void Update()
    {
        MyHitCountText.text = MyHitCount.ToString();
        EnemyHitCountText.text = EnemyHitCount.ToString();

        if(MyHitCount >= 5 || EnemyHitCount >= 5)
        {
            if (MyHitCount > EnemyHitCount||EnemyHitCount > MyHitCount)
            {
                StartCoroutine("LoadScene");
                Time.timeScale = 0f;
            }
        }

        if (MyHitCount >= 4 || EnemyHitCount >= 4)
        {
            if (Ending)
            {
                AudioSource.Stop();
                AudioSource.clip = EndingBGM;
                AudioSource.Play();
                Ending = false;
            }
        }
    }

    IEnumerator LoadScene()
    {
        // The wait is real-time because timeScale is already zero, and a scaled wait would never
        // finish.
        yield return new WaitForSecondsRealtime(1f);
        SceneManager.LoadScene("EndScene");
    }
}
