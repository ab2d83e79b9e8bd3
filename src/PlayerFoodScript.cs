/*
 * Tracks the food the player carries and has delivered. Each food object registers itself in
 * foodNeeded at Start. Touching a needed food hides it and moves it to currentFood. Touching the
 * Hideout moves all carried food to foodDepositedList and checks for the win.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class PlayerFoodScript : MonoBehaviour
{
    public List<GameObject> foodNeeded = new List<GameObject>();
    List<GameObject> currentFood = new List<GameObject>();

    List<GameObject> foodDepositedList = new List<GameObject>();
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Food")
        {
            // Food not registered in foodNeeded is ignored and stays active.
            if(foodNeeded.Contains(collision.gameObject))
            {
                currentFood.Add(collision.gameObject);
                collision.gameObject.SetActive(false);
            }
            
        }
        else if(collision.tag == "Hideout")
        {
            foreach(GameObject g in currentFood)
            {
                foodDepositedList.Add(g);
            }
            currentFood = new List<GameObject>();
            // Runs even with nothing carried. If foodNeeded is empty, 0 equals 0 and the win
            // fires.
            CheckIfWin();

        }
        
    }

    void CheckIfWin()
    {
        // Example: three needed items win once three have been deposited, over any number of
        // trips.
        if (foodNeeded.Count == foodDepositedList.Count)
        {
            GameObject.FindGameObjectWithTag("ScoreManager").GetComponent<ScoreScript>().StopTimer();
            GetComponent<UnityEngine.InputSystem.PlayerInput>().DeactivateInput();
            GameObject.FindGameObjectWithTag("UI").GetComponentInChildren<Animator>().SetTrigger("Win");

        }
    }
}
