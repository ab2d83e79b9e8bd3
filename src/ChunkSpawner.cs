using UnityEngine;

public class ChunkSpawner : MonoBehaviour
{
    public GameObject[] chunks;
    // Start is called before the first frame update
    void Start()
    {
        // Chunks must not be empty; Random.Range's int max is exclusive, so every chunk can be
        // chosen.
        int random = Random.Range(0, chunks.Length);
        Instantiate(chunks[random], this.transform);

    }

}
