/*
 * Holds handlers for the menu and result screen. SetScores shows the strings ScoreScript supplies.
 * The menu methods swap one image's sprite, and the tutorial methods toggle its panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class UIScript : MonoBehaviour
{
    public TMP_Text bestScore;
    public TMP_Text currentScore;

    public GameObject tutorialObject;
    public GameObject menuObject;

    public Sprite normalMenu;
    public Sprite playMenu;
    public Sprite quitMenu;
    public Sprite tutMenu;

    public void SetScores(string bestScore, string currentScore)
    {
        this.bestScore.text = bestScore;
        this.currentScore.text = currentScore;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void RestartGame()
    {
        // Reloads the same scene an enemy contact loads, so Start logic such as the timer runs
        // again.
        SceneManager.LoadScene("GameplayScene");
    }

    public void Tutorial()
    {
        // The null checks let this component sit in scenes with no tutorial panel.
        if(tutorialObject != null)
        {
            tutorialObject.SetActive(true);
        }
    }

    public void closeTutorial()
    {
        if (tutorialObject != null)
        {
            tutorialObject.SetActive(false);
        }
    }


    public void OnPlayMenu()
    {
        
        // Needs an Image on menuObject.
        menuObject.GetComponent<Image>().sprite = playMenu;
    }

    public void OnQuitMenu()
    {
        menuObject.GetComponent<Image>().sprite = quitMenu;
    }

    public void OnTutMenu()
    {
        menuObject.GetComponent<Image>().sprite = tutMenu;
    }

    public void DefaultMenu()
    {
        menuObject.GetComponent<Image>().sprite = normalMenu;
    }
}
