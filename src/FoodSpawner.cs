using UnityEngine;
using System.Linq;


public class FoodSpawner : MonoBehaviour
{
    public GameObject[] foodObjects;
    // Start is called before the first frame update
    void Start()
    {
        // An empty spawner spawns nothing instead of throwing.
        if(foodObjects.Count() > 0)
        {
            int random = Random.Range(0, foodObjects.Length);
            Instantiate(foodObjects[random], this.transform);
        }
        
    }
}
