using UnityEngine;
using UnityEngine.UI;

public class FoodScript : MonoBehaviour
{
    public string foodName;
    public Image image;
    // Start is called before the first frame update
    void Start()
    {
        // Each food registers itself as needed in Start, so the win count is the number of food
        // objects spawned, not picked up.
        GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerFoodScript>().foodNeeded.Add(this.gameObject);
    }
}
