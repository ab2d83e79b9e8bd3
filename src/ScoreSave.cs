/*
 * Keeps the best time in PlayerPrefs under one int key, where lower is better and 0 means none
 * yet. It lives across scene loads.
 */
using UnityEngine;

public class ScoreSave : MonoBehaviour
{
    private const string HIGH_SCORE_KEY = "HighScore";
    int minutes = 99;
    int seconds = 99;
    int milliseconds = 99;
    bool original = false;

    public void SetScore(int minutes, int seconds, int milliseconds)
    {
        
        // Packs the time into one int: 1 min 5 s 30 gives 60000 + 5000 + 30 = 65030.
        int newScore = minutes * 60000 + seconds * 1000 + milliseconds;
        int highScore = PlayerPrefs.GetInt(HIGH_SCORE_KEY, 0);

        if (newScore < highScore || highScore == 0)
        {
            PlayerPrefs.SetInt(HIGH_SCORE_KEY, newScore);
            PlayerPrefs.Save();
        }
    }

    public string GetScore()
    {
        int highScore = PlayerPrefs.GetInt(HIGH_SCORE_KEY, 0);
        int min = highScore / 60000;
        int sec = (highScore % 60000) / 1000;
        // Unpacks with the same weights, so 65030 gives 1, 5 and 30, formatted as 1:05:30.
        int milli = highScore % 1000;
        return string.Format("{0:0}:{1:00}:{2:00}", min, sec, milli);

    }
    // Start is called before the first frame update
    void Start()
    {
        // The first copy marks itself original. A copy brought in by a reloaded scene finds two
        // tagged objects and destroys the non-original one.
        if (GameObject.FindGameObjectsWithTag("ScoreSave").Length == 1)
        {
            original = true;
        }
        else
        {
            foreach(GameObject obj in GameObject.FindGameObjectsWithTag("ScoreSave"))
            {
                if (!obj.GetComponent<ScoreSave>().getOriginal())
                {
                    Destroy(obj);
                }
            }

        }
        DontDestroyOnLoad(this);
        
    }

    public bool getOriginal()
    {
        return original;
    }

}
