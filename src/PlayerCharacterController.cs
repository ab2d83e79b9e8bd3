using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class PlayerCharacterController : MonoBehaviour
{
    [Header("Movement")]
    public float moveSpeed = 5f;
    public float sprintMultiplier = 1.5f;
    public float jumpForce = 10f;
    public float wallJumpForceX = 8f;
    public float wallJumpForceY = 8f;
    public float wallSlideSpeed = 1f;
    public float crouchSpeedMultiplier = 0.5f;
    [Range(0f, 1f)]

    [Header("Air Control")]
    public float airControl = 0.5f;

    [Header("Ground Check")]
    public Transform groundCheck;
    public LayerMask groundLayer;
    public float groundCheckRadius = 0.2f;

    [Header("Wall Check")]
    public Transform wallCheck;
    public LayerMask wallLayer;
    private bool isFacingRight = true;
    public float wallCheckRadius = 0.2f;

    [Header("Wall Sticking")]
    public float wallStickGravity = -1;
    private bool canWallStick = true;

    [Header("Jump Adjustments")]
    public float coyoteTime = 0.1f;
    public float jumpBufferTime = 0.1f;
    public float jumpHeightVariation = 0.5f;

    [Header("Smoothing")]
    public float accelerationTime = 0.1f;
    public float decelerationTime = 0.1f;
    public float landingLag = 0.1f;

    private Rigidbody2D rb;
    private bool isSprinting;
    private bool isCrouching;
    private bool isGrounded;
    private bool canLand = true;
    public bool isTouchingWall;
    private bool isOnWall;
    private bool canWallJump;
    private bool isWallSticking;

    private float defaultGravity;

    private bool isCoyoteTime;
    private bool checkCoyoteTime;
    private float jumpBufferCounter;
    private bool isJumpBuffered;

    private float velocityXSmoothing;

    private PlayerInput controls;
    private bool canHide;
    private GameObject objectToHideBehind;
    private Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        defaultGravity = GetComponent<Rigidbody2D>().gravityScale;
        rb = GetComponent<Rigidbody2D>();
        controls = GetComponent<PlayerInput>();
    }

    // Update is called once per frame
    void Update()
    {
        
        Movement();
        WallInteraction();
        
        animator.SetBool("isGrounded", isGrounded);
        animator.SetBool("isWallSticking", isWallSticking);
    }

    void Movement()
    {
        animator.SetFloat("Speed", System.Math.Abs(rb.velocity.normalized.x));
        animator.SetFloat("yVelocity", rb.velocity.y);
        float currentMoveSpeed = moveSpeed;
        if (isSprinting)
        {
            currentMoveSpeed *= sprintMultiplier;
        }
        if(isCrouching)
        {
            currentMoveSpeed *= crouchSpeedMultiplier;
        }

        if (!isGrounded)
        {
            
            if(!checkCoyoteTime)
            {
                checkCoyoteTime = true;
                StartCoroutine(CoyoteTime());
            }
            float targetVelocityX = controls.actions["Move"].ReadValue<Vector2>().x * currentMoveSpeed;
            float horizontalVelocity = Mathf.SmoothDamp(rb.velocity.x, targetVelocityX, ref velocityXSmoothing, accelerationTime);
            rb.velocity = new Vector2(horizontalVelocity, rb.velocity.y);
        }
        else
        {
            float targetVelocityX = controls.actions["Move"].ReadValue<Vector2>().x * currentMoveSpeed;
            if (Mathf.Abs(targetVelocityX - rb.velocity.x) > 0.1f)
            {
                float horizontalVelocity = Mathf.SmoothDamp(rb.velocity.x, targetVelocityX, ref velocityXSmoothing, Mathf.Abs(targetVelocityX) > 0 ? accelerationTime : decelerationTime);
                rb.velocity = new Vector2(horizontalVelocity, rb.velocity.y);
            }
            else
            {
                rb.velocity = new Vector2(targetVelocityX, rb.velocity.y);
            }
        }

        if (isWallSticking)
        {
            rb.gravityScale = wallStickGravity;
            float targetVelocityY = controls.actions["Move"].ReadValue<Vector2>().y;
            rb.velocity = new Vector2(rb.velocity.x, targetVelocityY * moveSpeed) ;
        }
        else
        {
            rb.gravityScale = defaultGravity;

            canWallJump = false;

        }
        if (controls.actions["Move"].ReadValue<Vector2>().x > 0 && !isFacingRight)
        {
            Flip();
        }
        else if(controls.actions["Move"].ReadValue<Vector2>().x < 0 && isFacingRight)
        {
            Flip();
        }
    }

    void OnJump(InputValue value)
    {
        
        if (value.isPressed )
        {
            Jump();
        }
    }

    void WallInteraction()
    {
        
        
        isTouchingWall = Physics2D.OverlapCircle(wallCheck.position, wallCheckRadius, wallLayer);
        isOnWall = isTouchingWall && !isGrounded;

        if (isOnWall && canWallStick)
        {
            
            isWallSticking = true;
            canWallJump = true;
        }

        if (!isTouchingWall || (isGrounded && !isOnWall))
        {
            isWallSticking = false;
        }
    }

    void OnSprint(InputValue value)
    {
        
        isSprinting = value.isPressed;
    }

    void OnCrouch(InputValue value)
    {
        isCrouching = value.isPressed;
    }

    void Flip()
    {
        
        isFacingRight = !isFacingRight;
        Vector3 scale = transform.localScale;
        scale.x *= -1;
        transform.localScale = scale;
    }

    private void FixedUpdate()
    {
        
        isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, groundLayer);
        if (isGrounded && checkCoyoteTime)
        {
            OnLand();
        }

        if (controls.actions["Jump"].IsPressed() && rb.velocity.y > 0)
        {
            float jumpHeightCut = jumpHeightVariation * (rb.velocity.y / jumpForce);
            rb.velocity += Vector2.down * jumpHeightCut * Physics2D.gravity.y * Time.fixedDeltaTime;
        }
    }

    private void OnLand()
    {
        if (isJumpBuffered)
        {
            Jump();
        }
        checkCoyoteTime = false;
        canLand = false;
        StartCoroutine(LandingLag());
    }
    private IEnumerator LandingLag()
    {
        yield return new WaitForSeconds(landingLag);
        canLand = true;
    }
    void Jump()
    {
        if (isCoyoteTime || (isGrounded && canLand ))
        {
            rb.velocity = new Vector2(rb.velocity.x, jumpForce);
            
            isCoyoteTime = false;
            isJumpBuffered = false;
          
        }
        else if (canWallJump)
        { 
            StartCoroutine(WallStickLag());
            isWallSticking = false;
            
            if (transform.localScale.x < 0)
            {
                rb.velocity = new Vector2(Vector2.right.x *wallJumpForceX, wallJumpForceY);
                canWallJump = false;
                Flip();
            }
            else
            {
                rb.velocity = new Vector2(Vector2.left.x * wallJumpForceX, wallJumpForceY);
                canWallJump = false;
                Flip();
            }
        }
        else
        {
            if (!isJumpBuffered)
            {
                
                StartCoroutine(JumpBuffer());
            }
        }
    }

    void OnHide()
    {
        if(canHide)
        {
            if (controls.currentActionMap.name == "Player Overworld" && isGrounded)
            {
                controls.SwitchCurrentActionMap("Hide Map");
                gameObject.layer = 0;
                GetComponent<SpriteRenderer>().enabled = false;
                rb.excludeLayers = LayerMask.GetMask("Enemy");
            }
            else if(controls.currentActionMap.name == "Hide Map")
            {
                controls.SwitchCurrentActionMap("Player Overworld");
                gameObject.layer = 8;
                GetComponent<SpriteRenderer>().enabled = true;
                rb.excludeLayers = 0;
            }
        }
        

    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.tag == "ObjectForHiding")
        {
            canHide = true;
            objectToHideBehind = other.gameObject;
            other.GetComponentInChildren<TMP_Text>().enabled = true;
        }
        
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "ObjectForHiding")
        {
            canHide = false;
            objectToHideBehind = null;
            other.GetComponentInChildren<TMP_Text>().enabled = false;
        }
    }

    private IEnumerator WallStickLag()
    {
        canWallStick = false;
        yield return new WaitForSeconds(0.5f);
        canWallStick = true;
    }
    private IEnumerator JumpBuffer()
    {
        isJumpBuffered = true;
        yield return new WaitForSeconds(jumpBufferTime);
        isJumpBuffered = false;
    }
    private IEnumerator CoyoteTime()
    {
        isCoyoteTime = true;
        yield return new WaitForSeconds(coyoteTime);
        isCoyoteTime = false;

    }
    private void OnEsc()
    {
        #if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
        #else
        Application.Quit();
        #endif

    }
    
}
