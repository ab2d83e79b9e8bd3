/*
 * Runs a guard with three states held in isChasing and isReturning: patrol, chase, and return to
 * where it stood at Start. Each Update first feeds the animator, redraws the vision cone and sets
 * facing from velocity, then runs the current state's movement along with CheckForPlayer.
 * CheckForPlayer builds up chaseTimer while the player is visible, and once it reaches chaseDelay
 * the guard starts chasing. CheckIfPlayerLost turns a chase into a return after returnDelay
 * seconds without sight. Touching the player reloads GameplayScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public class EnemyAIScript : MonoBehaviour
{
    public float speed = 2f;
    public LayerMask playerLayer;
    public List<Transform> patrolPoints;
    public float chaseSpeed = 4f;
    public float visionRadius = 5f;
    /// <summary>
    /// Full width of the cone in degrees; sight tests compare against half of it.
    /// </summary>
    public float visionAngle = 45f;
    public float chaseDelay = 1f;
    public float returnDelay = 2f;
    public float patrolDelay = 1f;
    public LayerMask obstructionLayers;
    public LineRenderer visionConeRenderer;
    public Transform eyeTransform;
    public GameObject questionMark;
    public GameObject exclamationPoint;
    /// <summary>
    /// Start picks one entry at random, so the array needs at least one controller.
    /// </summary>
    public RuntimeAnimatorController[] animators;

    private Transform playerTransform;
    private Rigidbody2D rb;
    private bool isChasing;
    /// <summary>
    /// Seconds of continuous sight gathered before a chase starts. It resets to 0 whenever sight is
    /// lost.
    /// </summary>
    private float chaseTimer;
    private bool isGrounded;
    private float lostSightTimer;
    private bool isReturning;
    private bool isPlayerInSight;
    private int currentPatrolPoint;
    private Vector3 startingPosition;
    private bool stopPatrol;
    private Animator animator;



    private void Start()
    {
        animator = GetComponent<Animator>();
        animator.runtimeAnimatorController = animators[Random.Range(0, animators.Length)];
        playerTransform = GameObject.FindWithTag("Player").transform;
        rb = GetComponent<Rigidbody2D>();
        // Captured once here as the fixed target of ReturnToStart.
        startingPosition = transform.position;
    }

    private void Update()
    {
        


        animator.SetFloat("Speed", System.Math.Abs(rb.velocity.x));
        animator.SetBool("isChasing", isChasing);

        DrawVisionCone();
        // Facing is set before the state logic, so the cone and sight test use the direction from
        // last frame's velocity.
        CheckIfFlip();
        if (isChasing)
        {
            ChasePlayer();
            CheckForPlayer();
            CheckIfPlayerLost();
        }
        else if (isReturning)
        {
            // Sight is checked during the return, so seeing the player again can restart a chase
            // from here.
            CheckForPlayer();
            ReturnToStart();
        }
        else
        {
            Patrol();
            CheckForPlayer();
        }
    }
    private void CheckIfPlayerLost()
    {
        if (!isPlayerInSight)
        {
            // Example: with returnDelay 2, the guard stays chasing through two unseen seconds, and
            // any sighted frame starts the count again.
            lostSightTimer += Time.deltaTime;
            if (lostSightTimer >= returnDelay)
            {
                isChasing = false;
                isReturning = true;
                lostSightTimer = 0f;
            }
        }
        else
        {
            lostSightTimer = 0f;
        }
    }
    /// <summary>
    /// Flies straight at the start point with no ground handling; the state ends within 0.5 units,
    /// where the guard stops, then patrol resumes at the old patrol index.
    /// </summary>
    private void ReturnToStart()
    {
        Vector2 direction = (startingPosition - transform.position).normalized;
        rb.velocity = direction * speed;
        Color color = exclamationPoint.GetComponent<SpriteRenderer>().color;
        // Hides the exclamation mark that was shown while chasing.
        exclamationPoint.GetComponent<SpriteRenderer>().color = new Color(color.r, color.g, color.b, 0);
        if (Vector2.Distance(transform.position, startingPosition) < 0.5f)
        {
            isReturning = false;
            rb.velocity = Vector2.zero;
        }
    }

    private void Patrol()
    {
        if (!stopPatrol)
        {
            // With zero or one patrol point the guard never moves on its own.
            if(patrolPoints.Count > 1)
            {
                if (Vector2.Distance(transform.position, patrolPoints[currentPatrolPoint].position) < 0.5f)
                {
                    // The index advances at once while stopPatrol holds the guard still for patrolDelay.
                    stopPatrol = true;
                    rb.velocity = Vector2.zero;
                    StartCoroutine(PatrolDelay());
                    if (currentPatrolPoint == patrolPoints.Count - 1)
                    {
                        currentPatrolPoint = 0;
                    }
                    else
                    {
                        currentPatrolPoint++;
                    }
                }
                else
                {
                    Vector2 direction = (patrolPoints[currentPatrolPoint].position - transform.position).normalized;
                    rb.velocity = direction * speed;
                }
            }
            
        }
        
    }

    private void CheckForPlayer()
    {
        Vector2 directionToPlayer = (playerTransform.position - eyeTransform.position).normalized;
        float angleToPlayer = Vector2.Angle(eyeTransform.right, directionToPlayer);
        // A single ray against player and obstruction layers returns the first collider it meets.
        // A wall in front of the player therefore blocks sight.
        RaycastHit2D obstructionHit = Physics2D.Raycast(eyeTransform.position, directionToPlayer, visionRadius, playerLayer | obstructionLayers);
        if (obstructionHit.collider != null)
        {
            
            // Player is within the line of sight and the vision cone
            if (obstructionHit.collider.gameObject.layer == 8 && angleToPlayer < visionAngle * 0.5f)
            {
                if (isChasing)
                {
                    isPlayerInSight = true;
                    Color color = exclamationPoint.GetComponent<SpriteRenderer>().color;
                    exclamationPoint.GetComponent<SpriteRenderer>().color = new Color(color.r, color.g, color.b, 1);
                }
                else
                {
                    isPlayerInSight = true;
                    chaseTimer += Time.deltaTime;
                    Color currentColor = questionMark.GetComponent<SpriteRenderer>().color;
                    // The question mark fades in as suspicion builds. With chaseDelay 1, after
                    // 0.25 s of sight its alpha is 0.25.
                    questionMark.GetComponent<SpriteRenderer>().color = new Color(currentColor.r, currentColor.g, currentColor.b, chaseTimer / chaseDelay);
                    if (chaseTimer >= chaseDelay)
                    {
                        // Clears the return state so a guard spotted on its way home switches
                        // straight to chasing.
                        isReturning = false;
                        questionMark.GetComponent<SpriteRenderer>().color = new Color(currentColor.r, currentColor.g, currentColor.b, 0);
                        currentColor = exclamationPoint.GetComponent<SpriteRenderer>().color;
                        exclamationPoint.GetComponent<SpriteRenderer>().color = new Color(currentColor.r, currentColor.g, currentColor.b, 1);
                        isChasing = true;
                        chaseTimer = 0f;
                    }
                }
            }
            else
            {
                // Something other than the player blocked the ray, or the player is outside the
                // cone. Suspicion and the question mark reset at once.
                Color currentColor = questionMark.GetComponent<SpriteRenderer>().color;
                questionMark.GetComponent<SpriteRenderer>().color = new Color(currentColor.r, currentColor.g, currentColor.b, 0);
                isPlayerInSight = false;
                chaseTimer = 0f;
            }

            Debug.DrawLine(eyeTransform.position, obstructionHit.point, Color.red);
        }
        else
        {
            if (Physics2D.Raycast(eyeTransform.position, directionToPlayer, visionRadius, playerLayer) && angleToPlayer < visionAngle * 0.5f)
            {
                if (isChasing)
                {
                    isPlayerInSight = true;
                }
                else
                {
                    isPlayerInSight = true;
                    chaseTimer += Time.deltaTime;
                    if (chaseTimer >= chaseDelay)
                    {
                        isChasing = true;
                        chaseTimer = 0f;
                    }
                }
            }
            else
            {
                isPlayerInSight = false;
                chaseTimer = 0f;
            }

            Debug.DrawLine(eyeTransform.position, obstructionHit.point, Color.green);
        }
    }

    private void ChasePlayer()
    {
        // Grounded means a 0.1-unit downward ray hits the Ground layer. When grounded, vertical
        // speed is zeroed, so the pursuit is horizontal only.
        isGrounded = Physics2D.Raycast(transform.position, Vector2.down, 0.1f, LayerMask.GetMask("Ground"));
        Vector2 direction = (playerTransform.position - transform.position).normalized;

        if (isGrounded)
        {
            rb.velocity = new Vector2(direction.x * chaseSpeed, 0f);
        }
        else
        {
            // In the air the vertical speed is kept so gravity still acts.
            rb.velocity = new Vector2(direction.x * chaseSpeed, rb.velocity.y);
        }
    }
    private void CheckIfFlip()
    {
        if(rb.velocity.x > 0)
        {
            // Turning 180 degrees about y mirrors the sprite and transform.right, which the cone
            // drawing follows. The question mark is reset to identity so it is never shown
            // mirrored. Zero x velocity keeps the last facing.
            transform.rotation = Quaternion.Euler(0, 0, 0);
            questionMark.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        else if (rb.velocity.x < 0)
        {
            transform.rotation = Quaternion.Euler(0, 180, 0);
            questionMark.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }
    private IEnumerator PatrolDelay()
    {
        yield return new WaitForSeconds(patrolDelay);
        // Releases the hold set in Patrol. By now currentPatrolPoint already names the next point.
        stopPatrol = false;
    }

    /// <summary>
    /// Draws 13 points: the eye, then 12 rim points from -angle/2 to +angle/2.
    /// </summary>
    private void DrawVisionCone()
    {
        int segmentCount = 12;
        // With the default 45-degree cone this gives 45 / 11 ≈ 4.09 degrees between rim points.
        float angleStep = visionAngle / (segmentCount - 1);

        visionConeRenderer.positionCount = segmentCount + 1;

        Vector3 direction = transform.right;

        visionConeRenderer.SetPosition(0, eyeTransform.position);

        for (int i = 1; i <= segmentCount; i++)
        {
            Vector3 rimDirection = Quaternion.AngleAxis(-visionAngle * 0.5f + (angleStep * (i - 1)), Vector3.forward) * direction;
            Vector3 point = eyeTransform.position + rimDirection * visionRadius;

            visionConeRenderer.SetPosition(i, point);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            // Any contact with the player restarts the gameplay scene.
            SceneManager.LoadScene("GameplayScene");
        }
    }
}
