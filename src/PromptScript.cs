using UnityEngine;

/// <summary>
/// Holds only an empty Start.
/// </summary>
public class PromptScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
}
