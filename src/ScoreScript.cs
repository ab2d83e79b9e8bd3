/*
 * Times the run from scene start and shows it each frame. When PlayerFoodScript calls StopTimer on
 * a win, the time goes to ScoreSave for the stored best, to the leaderboard, and to UIScript with
 * the best time.
 */
using UnityEngine;
using TMPro;
using Dan.Main;
using Dan.Demo;

public class ScoreScript : MonoBehaviour
{
    public TMP_Text timerText;
    private float startTime;
    private bool timerRunning;

    public LeaderboardShowcase leaderboardShowcase;

    int minutes;
    int seconds;
    int hundredths;
    string currentScore;
    void Start()
    {
        startTime = Time.time;
        timerRunning = true;
    }

    void Update()
    {
        if (timerRunning)
        {
            float currentTime = Time.time - startTime;
            minutes = Mathf.FloorToInt(currentTime / 60f);
            seconds = Mathf.FloorToInt(currentTime % 60f);
            // 3.456 s gives 45, which is stored as the milliseconds term of the score.
            hundredths = Mathf.FloorToInt((currentTime * 100) % 100);
            currentScore = string.Format("{0:0}:{1:00}:{2:00}", minutes, seconds, hundredths);
            timerText.text = "Score: " +currentScore ;
        }
    }
    public void StopTimer()
    {
        timerRunning = false;

        GameObject.FindGameObjectWithTag("ScoreSave").GetComponent<ScoreSave>().SetScore(minutes, seconds, hundredths);
        // Uses the same packing as ScoreSave, so the leaderboard and the stored best compare
        // alike.
        int score = minutes * 60000 + seconds * 1000 + hundredths;
        leaderboardShowcase.SetPlayerScore(score);
        // Read after SetScore, so a new record shows as the best at once.
        string bestScore = GameObject.FindGameObjectWithTag("ScoreSave").GetComponent<ScoreSave>().GetScore();
        GameObject.FindGameObjectWithTag("UI").GetComponent<UIScript>().SetScores(bestScore, currentScore);

    }
    public void ResetTimer()
    {
        startTime = Time.time;
        // Only the text changes here. timerRunning is untouched, so a stopped timer stays stopped.
        timerText.text = "00:00:000";
    }
}
