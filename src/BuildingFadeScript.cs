/*
 * Fades this building's sprite as the player walks in, so the interior shows. Each frame
 * UpdateAlpha reads the cached player position. Inside a y band around insideTransform, alpha
 * rises linearly from 0 at insideTransform to 1 at outsideTransform, on whichever side each lies.
 * Outside that band, the trigger-driven isInside flag and entranceOnRight choose fully clear or
 * fully opaque.
 */
using UnityEngine;
using UnityEngine.Windows;

public class BuildingFadeScript : MonoBehaviour
{
    public Transform insideTransform;
    public Transform outsideTransform;
    SpriteRenderer spriteRenderer;
    GameObject player;
    /// <summary>
    /// Half-height of the band around insideTransform's y where the gradient applies. With 1, a
    /// player 1.5 above it falls through to the fixed-alpha branch.
    /// </summary>
    public float yTolerance = 1;
    public bool entranceOnRight;
    /// <summary>
    /// Set only by this object's trigger callbacks for the Player tag, so this object needs a 2D
    /// trigger collider.
    /// </summary>
    bool isInside;
    public bool extraEntrance;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.tag == "Player")
        {
            isInside = true;
        }
    }
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            isInside = false;
        }
    }
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        player = GameObject.FindGameObjectWithTag("Player");
    }

    // Update is called once per frame
    void Update()
    {
        UpdateAlpha();
    }
    void UpdateAlpha()
    {
        float playerCenterX = player.transform.position.x;
        float playerCenterY = player.transform.position.y;

        // Check if the player is between the two x-values
        if (playerCenterX >= insideTransform.position.x && playerCenterX <= outsideTransform.position.x && playerCenterY <= (insideTransform.position.y + yTolerance) && playerCenterY >= (insideTransform.position.y - yTolerance))
        {
            float distanceFromInside = playerCenterX - insideTransform.position.x;
            float distanceToOutside = outsideTransform.position.x - playerCenterX;
            // Fraction of the way from inside to outside. With inside at x 0, outside at 4 and the
            // player at 1, alpha is 1 / (1 + 3) = 0.25, mostly see-through. The two transforms
            // need different x values.
            float alpha = distanceFromInside / (distanceFromInside + distanceToOutside);
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
        }
        
        else if(playerCenterX <= insideTransform.position.x && playerCenterX >= outsideTransform.position.x && playerCenterY <= (insideTransform.position.y + yTolerance) && playerCenterY >= (insideTransform.position.y - yTolerance))
        {
            float distanceFromInside = insideTransform.position.x - playerCenterX;
            float distanceToOutside = playerCenterX - outsideTransform.position.x;
            float alpha = distanceFromInside / (distanceFromInside + distanceToOutside);
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
        }
        
        else
        {
            // With extraEntrance set nothing is written here, so the last gradient alpha stays.
            if (!extraEntrance)
            {
                if (entranceOnRight)
                {
                    // Clear only when the player is at or left of insideTransform and also within
                    // the trigger.
                    if (playerCenterX <= insideTransform.position.x && isInside)
                    {
                        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0);
                    }
                    else
                    {
                        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
                    }
                }
                else
                {
                    if (playerCenterX >= insideTransform.position.x && isInside)
                    {
                        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0);
                    }
                    else
                    {
                        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
                    }
                }
            }
        }
    }
}
