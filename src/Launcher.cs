/*
 * Controls a 2D physics character that charges and fires launches, steers its spin in flight,
 * grabs walls with two hands and locks in place once both hands hold. Each frame, Update runs
 * input handling, the grab and latch checks, the ground and block raycasts, the off-camera check
 * and the distance-based grab release in a fixed order, then sets the hand colliders and finally
 * walks. Coroutines handle the timed parts: Launch charges direction and power before calling
 * Jump, TimedGrab opens a short grab window, TestLatch turns two grabs into fixed joints, and
 * GrabTimer releases grabs that never latch. The public flags launching, startingLaunch, grabbing,
 * latching and folding are the state these steps share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Launcher : MonoBehaviour
{
    [Header("Power Vars")]
    [SerializeField] private float powerMultiplier = 10;
    /// <summary>
    /// Torque per second applied while steering in flight; Control multiplies it by Time.deltaTime
    /// so the spin-up does not depend on frame rate.
    /// </summary>
    [SerializeField] private float torqueMultipler = 10;
    [SerializeField] private float walkingSpeed = 1;
    /// <summary>
    /// Length in seconds of the window opened by TimedGrab, during which a hand touching a wall
    /// grabs it.
    /// </summary>
    [SerializeField] private float grabTime = 0.25f;
    /// <summary>
    /// Normal arm joint limits, restored by Control whenever the Fold input is not active.
    /// </summary>
    [SerializeField] private float armMinAngle = -20;
    [SerializeField] private float armMaxAngle = 20;

    [Header("Cached Refs")]
    [SerializeField] private GameObject player;

    [SerializeField] private Grabber hand;
    [SerializeField] private GameObject realHand;
    
    [SerializeField] private Grabber hand1;
    [SerializeField] private GameObject realHand1;

    [SerializeField] GameObject head;
    GameStatus gameStatus;

    /// <summary>
    /// The Grabber that last succeeded in Grab.
    /// </summary>
    Grabber grabHand;

    /// <summary>
    /// Set when either hand grabs and cleared by Ungrab or FullUngrab; steering and folding only
    /// work while it is false.
    /// </summary>
    public bool grabbing = true;
    /// <summary>
    /// Set by TestLatch at its start and cleared only by Ungrab or FullUngrab. With the initializer
    /// value of true, Latch cannot start and Walk stays off until one of those runs, which every
    /// Jump does.
    /// </summary>
    public bool latching = true;

    Rigidbody2D rb;

    [Header("Arm Refs and Variables")]
    [SerializeField] HingeJoint2D leftArmJoint;
    [SerializeField] HingeJoint2D rightArmJoint;
    /// <summary>
    /// Grab radius given to both hands once they latch; FullUngrab and Ungrab put back each hand's
    /// originalGrabRadius.
    /// </summary>
    [SerializeField] float latchedGrabRadius;
    [SerializeField] float leftArmFoldMinAngle;
    [SerializeField] float leftArmFoldMaxAngle;
    [SerializeField] float rightArmFoldMinAngle;
    [SerializeField] float rightArmFoldMaxAngle;
    [SerializeField] float rightMotorSpeed;
    [SerializeField] float leftMotorSpeed;
    /// <summary>
    /// Joint angles at which unfolding is treated as finished; see the unfold branch in Control.
    /// </summary>
    [SerializeField] float rightReturnAngle;
    [SerializeField] float leftReturnAngle;

    [Header("Public Bools")]
    public bool launching = false;
    public bool folding = false;
    public bool grabTimerActive = false;
    public bool tryingGrab = false;
    public bool startingLaunch = false;
    public bool walking = false;
    public bool onGround = false;
    public bool facingBlock = false;

    /// <summary>
    /// Height at the previous Jump. The next Jump compares it with the current height to decide
    /// whether the last jump ended in a fall.
    /// </summary>
    float startHeight = 0;
    float endHeight = 0;

    // Start is called before the first frame update
    void Start()
    {
        gameStatus = FindObjectOfType<GameStatus>();
        rb = GetComponent<Rigidbody2D>();
        // Resets the global time scale to normal, which affects Time.deltaTime and every
        // WaitForSeconds used by the coroutines below.
        Time.timeScale = 1;
    }

    // Update is called once per frame
    void Update()
    {

        // Control runs first so the fold and grab state it sets this frame is already in place for
        // the latch, ground and collider steps that follow.
        Control();
        TrySecondaryGrab();
        Latch();
        CheckGround();
        CheckStopped();
        CheckBlock();
        CheckPlayerIsInCamera();
        BreakGrab();

        // A grabbing hand turns off its own collider each frame; while folding, Control's setting
        // from earlier in the same frame stays.
        if (hand.grabbing)
        {
            hand.collider.enabled = false;
        }
        else if (!folding)
        {
            hand.collider.enabled = true;
        }

        if (hand1.grabbing)
        {
            hand1.collider.enabled = false;
        }
        else if (!folding)
        {
            hand1.collider.enabled = true;
        }

        // Walk runs last so it uses the onGround and facingBlock values from this frame's
        // raycasts.
        Walk();
    }

    private void Walk()
    {
        // Walking only happens while standing on a block, with no launch running or charging and
        // no latch.
        if (onGround && facingBlock && !launching && !startingLaunch && !latching)
        {
            walking = true;
        }
        else
        {
            walking = false;
        }

        if (walking)
        {
            if (Input.GetAxis("Horizontal") > 0)
            {
                // Moves the transform directly rather than the rigidbody; at walkingSpeed 1 and 60
                // fps this is about 0.0167 units per frame.
                transform.position = new Vector2(transform.position.x + walkingSpeed * Time.deltaTime, transform.position.y);
            }
            else if (Input.GetAxis("Horizontal") < 0)
            {
                transform.position = new Vector2(transform.position.x + -walkingSpeed * Time.deltaTime, transform.position.y);
            }
        }
    }

    private void Control()
    {
        if (Input.GetButton("Horizontal"))
        {
            if (Input.GetAxis("Horizontal") > 0 && launching && !grabbing)
            {

                // Caps the spin at 360 degrees per second; the negative torque turns clockwise
                // when Horizontal is positive.
                if (rb.angularVelocity > -360)
                {
                    rb.AddTorque(-torqueMultipler * Time.deltaTime);
                }
                else if (launching && grabbing)
                {
                    if (!hand.collidingWithWall || !hand1.collidingWithWall)
                    {
                        if (rb.angularVelocity > -360)
                        {
                            rb.AddTorque(-torqueMultipler * Time.deltaTime);
                        }
                    }
                }
            }

            if (Input.GetAxis("Horizontal") < 0 && launching && !grabbing)
            {

                if (rb.angularVelocity < 360)
                {
                    rb.AddTorque(torqueMultipler * Time.deltaTime);
                }
                else if (launching && grabbing)
                {
                    if (!hand.collidingWithWall || !hand1.collidingWithWall)
                    {
                        rb.AddTorque(torqueMultipler * Time.deltaTime);
                    }
                }
            }
        }

        // startingLaunch and launching keep a held Jump button from starting a second Launch while
        // one is charging or flying. The current transform is handed to gameStatus before the
        // charge begins.
        if (Input.GetButton("Jump") && !startingLaunch && !launching)
        {
            gameStatus.SetPlayerPos(transform);
            StartCoroutine(Launch());
        }

        // Folding is only possible in flight with no hand holding: the fold limits and motors pull
        // both arms in and the hand colliders are turned off.
        if (Input.GetAxis("Fold") > 0 && launching && !grabbing)
        {
            folding = true;

            JointAngleLimits2D rightLimits = rightArmJoint.limits;
            rightLimits.min = rightArmFoldMinAngle;
            rightLimits.max = rightArmFoldMaxAngle;
            rightArmJoint.limits = rightLimits;
            JointMotor2D rightMotor = rightArmJoint.motor;
            rightMotor.motorSpeed = rightMotorSpeed;
            rightArmJoint.motor = rightMotor;
            rightArmJoint.useMotor = true;
            

            JointAngleLimits2D leftLimits = leftArmJoint.limits;
            leftLimits.min = leftArmFoldMinAngle;
            leftLimits.max = leftArmFoldMaxAngle;
            leftArmJoint.limits = leftLimits;
            JointMotor2D leftMotor = leftArmJoint.motor;
            leftMotor.motorSpeed = leftMotorSpeed;
            leftArmJoint.motor = leftMotor;
            leftArmJoint.useMotor = true;

            hand.collider.enabled = false;
            hand1.collider.enabled = false;
            Debug.Log("(fold) Folding");
        }
        else
        {
            // Without Fold input the normal limits return. If the arms were folded, the motors run
            // in reverse until an arm passes its return angle.
            JointAngleLimits2D rightLimits = rightArmJoint.limits;
            rightLimits.min = armMinAngle;
            rightLimits.max = armMaxAngle;
            rightArmJoint.limits = rightLimits;
            JointMotor2D rightMotor = rightArmJoint.motor;
            if (folding)
            {
                rightMotor.motorSpeed = -rightMotorSpeed;
                rightArmJoint.motor = rightMotor;
                rightArmJoint.useMotor = true;

                // The left arm's angle decides whether the right-arm step ends folding. Because
                // folding can be cleared here, the left arm may take its motor-off branch in the
                // same frame.
                if (leftArmJoint.jointAngle < leftReturnAngle)
                {
                    folding = false;
                }
            }
            else
            {
                rightMotor.motorSpeed = 0;
                rightArmJoint.motor = rightMotor;
                rightArmJoint.useMotor = false;
            }

            JointAngleLimits2D leftLimits = leftArmJoint.limits;
            leftLimits.min = armMinAngle;
            leftLimits.max = armMaxAngle;
            leftArmJoint.limits = leftLimits;
            JointMotor2D leftMotor = leftArmJoint.motor;
            if (folding)
            {
                leftMotor.motorSpeed = -leftMotorSpeed;
                leftArmJoint.motor = leftMotor;
                leftArmJoint.useMotor = true;
                Debug.Log("(fold) UnFolding");

                // This check uses the right arm's angle and ends folding once that arm has swung
                // past rightReturnAngle.
                if (rightArmJoint.jointAngle > rightReturnAngle)
                {
                    folding = false;
                }
            }
            else
            {
                leftMotor.motorSpeed = 0;
                leftArmJoint.motor = leftMotor;
                leftArmJoint.useMotor = false;
            }

            // Turning the colliders back on here every frame is why the Update code after Control
            // only turns them off for a grabbing hand.
            hand.collider.enabled = true;
            hand1.collider.enabled = true;
        }

        // GetButtonDown fires once per press; tryingGrab stays true for grabTime seconds, and
        // during that time the checks below try a grab every frame.
        if (Input.GetButtonDown("Grab") && !tryingGrab)
        {
            StartCoroutine(TimedGrab());
        }

        if (tryingGrab)
        {
            if (hand.collidingWall != null)
            {
                // The wall's Rigidbody2D becomes the joint's connected body, and Grab itself
                // returns early if the hand is already grabbing.
                Grab(realHand, hand.collidingWall.GetComponent<Rigidbody2D>());
            }

            if (hand1.collidingWall != null)
            {
                Grab(realHand1, hand1.collidingWall.GetComponent<Rigidbody2D>());
            }
        }

        if (Input.GetButtonDown("Ungrab"))
        {
            FullUngrab();
        }
    }

    IEnumerator Launch()
    {
        // Blocks a new launch until Jump is called at the end of the charge.
        startingLaunch = true;

        float totalTime = 1f;
        float total = 0;
        // Seconds of charge spent in each direction: index 0 straight up (both or neither arrow),
        // 1 left, 2 right.
        float[] dirTime = new float[3];

        for (int i = 0; i < 3; i++)
        {
            dirTime[i] = 0;
        }

        float p = 0;
        float dir = 0;

        // Charging lasts while Jump is held, up to totalTime. Since total is the sum of dirTime,
        // the charge ends after about one second of hold at most.
        while (total < totalTime && Input.GetButton("Jump"))
        {
            if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKey(KeyCode.RightArrow) || !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow))
            {
                dirTime[0] += Time.deltaTime;
            }
            else if (Input.GetKey(KeyCode.LeftArrow))
            {
                // A nonzero "Inverse" preference swaps which arrow adds to left and which to
                // right.
                if (PlayerPrefs.GetInt("Inverse") == 0)
                {
                    dirTime[1] += Time.deltaTime;
                }
                else
                {
                    dirTime[2] += Time.deltaTime;
                }
            }
            else if (Input.GetKey(KeyCode.RightArrow))
            {
                if (PlayerPrefs.GetInt("Inverse") == 0)
                {
                    dirTime[2] += Time.deltaTime;
                }
                else
                {
                    dirTime[1] += Time.deltaTime;
                }
            }

            total = 0;
            for (int i = 0; i < 3; i++)
            {
                total += dirTime[i];
            }

            // The preview uses a fifth of the charge, so at most about 0.2 units of head offset.
            p = (total / totalTime)/5;

            Vector2 dirVector2 = new Vector2((-dirTime[1] + dirTime[2]) / total, dirTime[0] / total);
            // The 180-degree turn puts the head on the opposite side from the launch direction.
            // Example: 0.5 s straight and 0.5 s right gives (0.5, 0.5), 45 degrees, and a preview
            // at -135 degrees, down and to the left.
            dir = (Mathf.Atan2(dirVector2.y, dirVector2.x) * Mathf.Rad2Deg) - 180;
            head.transform.position = new Vector2(transform.position.x, transform.position.y) + p * new Vector2(Mathf.Cos(dir * Mathf.Deg2Rad), Mathf.Sin(dir * Mathf.Deg2Rad));

            yield return new WaitForEndOfFrame();
        }

        // The final power is the charge fraction: a full one-second hold gives about 1, and a 0.3
        // s tap gives 0.3.
        p = total / totalTime;

        Vector2 head_direction = new Vector2((-dirTime[1] + dirTime[2]) / total, dirTime[0] / total);
        // No 180-degree turn here. Continuing the example, the direction is 45 degrees, and with
        // powerMultiplier 10 Jump sets a velocity of about (7.07, 7.07).
        dir = (Mathf.Atan2(head_direction.y, head_direction.x) * Mathf.Rad2Deg);

        hand.Jump();
        hand1.Jump();

        // Both hands get their Jump call first; the body launches 0.33 s later, after the head is
        // put back on the body.
        yield return new WaitForSeconds(0.33f);

        head.transform.position = transform.position;

        Jump(p, dir);

        startingLaunch = false;

        Debug.Log("Launch control ended with a time of " + total + " with " + dirTime[0] + " straight, " + dirTime[1] + " left, " + dirTime[2] + " right.");
    }

    /// <summary>
    /// Opens the grab window; Control reads tryingGrab every frame, and TestLatch also closes the
    /// window early.
    /// </summary>
    IEnumerator TimedGrab()
    {
        tryingGrab = true;

        yield return new WaitForSeconds(grabTime);

        tryingGrab = false;
    }

    void BreakAim()
    {
        if (rb.velocity.magnitude > 1 && !launching)
        {
            Jump(0, 0);
            Debug.Log("Player is moving again, jumping");
        }
    }

    /// <summary>
    /// The ray follows the body's own down direction, 1.5 units long, against layers 10 and 11. On
    /// a hit the player is parented to that object so it moves with it; with no hit the parent is
    /// cleared.
    /// </summary>
    void CheckBlock()
    {
        RaycastHit2D hit = BlockCast();

        if (hit)
        {
            transform.parent = hit.transform;
        }
        else
        {
            transform.parent = null;
        }

        facingBlock = hit;
    }

    void CheckPlayerIsInCamera()
    {
        Vector3 screenPoint = Camera.main.WorldToViewportPoint(this.transform.position);

        // A viewport position outside 0 to 1 on either axis, or with z not above 0 (behind the
        // camera), means the player is not visible.
        if (!(screenPoint.x >= 0 && screenPoint.x <= 1 && screenPoint.y >= 0 && screenPoint.y <= 1 && screenPoint.z > 0))
        {
            FindObjectOfType<FollowPlayer>().SetFollow(true);
            // Also gives the follower a fixed target when the main camera sits at z above -1. This
            // runs and logs every frame the player stays out of view.
            if (Camera.main.transform.position.z > -1)
            {
                FindObjectOfType<FollowPlayer>().SetTarget(new Vector3(0, 0, -10), 0);
            }

            Debug.LogWarning("Player is out of view and will now be followed");
        }
    }

    /// <summary>
    /// Casts 1 unit straight down in world space, so onGround does not depend on the body's
    /// rotation. An upside-down landing during a launch snaps the rotation upright.
    /// </summary>
    void CheckGround()
    {
        RaycastHit2D hit = FlipCast();

        if (hit)
        {
            if (transform.eulerAngles.z > 90 && transform.eulerAngles.z < 270 || transform.eulerAngles.z < -90 && transform.eulerAngles.z > -270)
            {
                if (launching)
                {
                    transform.eulerAngles = Vector3.zero;
                }
            }
        }

        onGround = hit;
    }

    RaycastHit2D BlockCast()
    {
        int layerMask = 1 << 10 | 1 << 11;
        float length = 1.5f;

        RaycastHit2D hit;
        Debug.DrawRay(transform.position, -transform.up * length, Color.red);

        // The assignment stores the cast result in hit, which is returned either way; a miss
        // converts to false where CheckBlock uses it as a bool.
        if (hit = Physics2D.Raycast(transform.position, -transform.up, length, layerMask))
        {
            return hit;
        }
        else
        {
            return hit;
        }
    }

    RaycastHit2D FlipCast()
    {
        int layerMask = 1 << 10 | 1 << 11;
        float length = 1f;

        RaycastHit2D hit;
        Debug.DrawRay(transform.position, Vector2.down, Color.blue);

        if (hit = Physics2D.Raycast(transform.position, Vector2.down, length, layerMask))
        {
            return hit;
        }
        else
        {
            return hit;
        }
    }

    /// <summary>
    /// pos must hold at least three values: x, y and z. rot becomes the z rotation in degrees.
    /// </summary>
    public void SetPlayerPos(float[] pos, float rot)
    {
        transform.position = new Vector3(pos[0],pos[1],pos[2]);
        transform.eulerAngles = new Vector3(0, 0, rot);
    }

    void Latch()
    {
        // Starts the latch test once, at the first frame both hands grab; the latching flag keeps
        // further frames from starting more tests.
        if (hand.grabbing && hand1.grabbing && !latching)
        {
            StartCoroutine(TestLatch());
        }
    }

    IEnumerator TestLatch()
    {
        // Set before the wait, so while the 0.5 s test runs no second test starts and Walk is
        // blocked, even if the test fails.
        latching = true;
        tryingGrab = false;

        yield return new WaitForSeconds(0.5f);

        // Both hands must still hold after half a second. Each hand then swaps its grabJoint for
        // grabFixedJoint at the same anchor, and the body and both hands are frozen so the
        // character hangs still.
        if (hand.grabbing && hand1.grabbing)
        {
            hand.grabRadius = latchedGrabRadius;
            hand.grabFixedJoint.connectedBody = hand.collidingWall;
            hand.grabFixedJoint.connectedAnchor = hand.grabJoint.connectedAnchor;

            hand1.grabRadius = latchedGrabRadius;
            hand1.grabFixedJoint.connectedBody = hand1.collidingWall;
            hand1.grabFixedJoint.connectedAnchor = hand1.grabJoint.connectedAnchor;

            hand.grabFixedJoint.enabled = true;
            hand1.grabFixedJoint.enabled = true;

            player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
            hand.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
            hand1.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;

            hand.grabJoint.enabled = false;
            hand.grabJoint.connectedBody = null;
            hand.grabJoint.connectedAnchor = Vector2.zero;

            hand1.grabJoint.enabled = false;
            hand1.grabJoint.connectedBody = null;
            hand1.grabJoint.connectedAnchor = Vector2.zero;

            Debug.Log("(grab) Latching");
        }
    }

    public void Grab(GameObject h, Rigidbody2D wall)
    {
        // wall must have a Collider2D and h must have a Grabber on itself or a parent.
        Collider2D wallBounds = wall.GetComponent<Collider2D>();
        Grabber grabber = h.GetComponentInParent<Grabber>();

        // Refuses a hand already grabbing or one whose position lies inside the wall collider.
        if (!grabber.grabbing && !wallBounds.OverlapPoint(h.transform.position))
        {
            grabber.grabJoint.connectedBody = wall;
            Debug.Log("Ver very special spot on wall is " + wall.transform.InverseTransformPoint(wallBounds.ClosestPoint(grabber.hand.transform.position)));
            // connectedAnchor is given in the wall's local space, so the nearest point on the wall
            // collider to the hand is converted with InverseTransformPoint.
            grabber.grabJoint.connectedAnchor = wall.transform.InverseTransformPoint(wallBounds.ClosestPoint(grabber.hand.transform.position));
            
            grabber.grabJoint.enabled = true;

            // Only one GrabTimer runs at a time; a second grab during the countdown does not
            // restart it.
            if (!grabTimerActive)
            {
                StartCoroutine(GrabTimer());
            }

            grabHand = h.GetComponentInParent<Grabber>();
            grabbing = true;
            grabHand.grabbing = true;

            Debug.Log("(grab) " + h.name + " is grabbing");
        }
        else
        {
            Debug.Log(grabber.name + ".grabbing = " + grabber.grabbing + ". Hand is in wall: " + wallBounds.bounds.Contains(h.transform.position));
        }
    }

    void FullUngrab()
    {
        // Clears the freeze set by TestLatch on the body and on both hands, then resets the joints
        // of every Grabber in the scene, not only these two hands.
        rb.constraints = RigidbodyConstraints2D.None;

        Debug.Assert(hand != null, "Hand component is null");
        hand.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;

        Debug.Assert(hand1 != null, "Hand1 component is null");
        hand1.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;

        Grabber[] grabbers = FindObjectsOfType<Grabber>();

        foreach (Grabber g in grabbers)
        {
            g.grabJoint.enabled = false;
            g.grabJoint.connectedBody = null;
            g.grabJoint.connectedAnchor = Vector2.zero;

            g.grabFixedJoint.enabled = false;
            g.grabFixedJoint.connectedBody = null;
            g.grabFixedJoint.connectedAnchor = Vector2.zero;

            g.grabbing = false;
            g.grabRadius = g.originalGrabRadius;
        }

        grabbing = false;
        latching = false;

        Debug.Log("Ungrabbing " + gameObject.name);
    }

    /// <summary>
    /// Releases only grabber h, but unfreezes the body and both hands and clears the launcher-wide
    /// grabbing and latching flags.
    /// </summary>
    public void Ungrab(Grabber h)
    {
        rb.constraints = RigidbodyConstraints2D.None;
        hand.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        hand1.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;

        h.grabJoint.enabled = false;
        h.grabJoint.connectedBody = null;
        h.grabJoint.connectedAnchor = Vector2.zero;

        h.grabFixedJoint.enabled = false;
        h.grabFixedJoint.connectedBody = null;
        h.grabFixedJoint.connectedAnchor = Vector2.zero;

        h.grabbing = false;
        h.grabRadius = h.originalGrabRadius;
        grabbing = false;
        latching = false;
    }

    /// <summary>
    /// Gives a grab about one second to become a full latch, then flashes the sprite gray with
    /// shorter and shorter gaps. Each flash runs only while the latch is still missing, and a final
    /// check releases everything with FullUngrab.
    /// </summary>
    IEnumerator GrabTimer()
    {
        grabTimerActive = true;

        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

        yield return new WaitForSeconds(1);

        // "Not latched" here means latching is false, grabbing is false, or neither hand is
        // grabbing. If that stays true, the whole sequence runs 1 + 0.75 + 0.625 + 0.375 + 4 ×
        // 0.3125 = 4 seconds before the release.
        if (!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            spriteRenderer.color = Color.gray;

            yield return new WaitForSeconds(0.25f);

            spriteRenderer.color = Color.white;
            
            yield return new WaitForSeconds(0.5f);
        }

        if (!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            spriteRenderer.color = Color.gray;

            yield return new WaitForSeconds(0.125f);

            spriteRenderer.color = Color.white;

            yield return new WaitForSeconds(0.5f);
        }

        if (!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            spriteRenderer.color = Color.gray;

            yield return new WaitForSeconds(0.125f);

            spriteRenderer.color = Color.white;

            yield return new WaitForSeconds(0.25f);
        }

        if (!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            spriteRenderer.color = Color.gray;

            yield return new WaitForSeconds(0.0625f);

            spriteRenderer.color = Color.white;

            yield return new WaitForSeconds(0.25f);
        }

        if (!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            spriteRenderer.color = Color.gray;

            yield return new WaitForSeconds(0.0625f);

            spriteRenderer.color = Color.white;

            yield return new WaitForSeconds(0.25f);
        }

        if (!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            spriteRenderer.color = Color.gray;

            yield return new WaitForSeconds(0.0625f);

            spriteRenderer.color = Color.white;

            yield return new WaitForSeconds(0.25f);
        }

        if (!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            yield return new WaitForSeconds(0.25f);

            spriteRenderer.color = Color.gray;

            yield return new WaitForSeconds(0.0625f);

            spriteRenderer.color = Color.white;
        }

        if(!latching || !grabbing || !hand.grabbing && !hand1.grabbing)
        {
            Debug.Log("Grab Timer ended and still not latching");
            FullUngrab();
        }

        grabTimerActive = false;
    }

    /// <summary>
    /// Handles the case where exactly one hand holds: the two nested checks together mean one of
    /// the two is grabbing and the other is not.
    /// </summary>
    void TrySecondaryGrab()
    {
        if (hand.collidingWithWall && hand1.collidingWithWall)
        {
            if (!hand.grabbing || !hand1.grabbing)
            {
                if (hand.grabbing || hand1.grabbing)
                {
                    // When both hands touch layer-10 walls, both are sent to Grab; the hand
                    // already holding is refused inside Grab, so only the free hand grabs.
                    if(hand.collidingWall.gameObject.layer == 10 && hand1.collidingWall.gameObject.layer == 10)
                    {
                        Debug.Log("(grab) Trying secondary grab");
                        Grab(realHand, hand.collidingWall.GetComponent<Rigidbody2D>());
                        Grab(realHand1, hand1.collidingWall.GetComponent<Rigidbody2D>());
                    }
                }
            }
        }
        else if (!hand.collidingWithWall || !hand1.collidingWithWall)
        {
            // If a hand is not touching a wall, both arm motors run at a tenth of the fold speed,
            // turning the arms so the free hand can reach.
            if (!hand.grabbing || !hand1.grabbing)
            {
                if (hand.grabbing || hand1.grabbing)
                {
                    // Right Arm
                    JointMotor2D motor = rightArmJoint.motor;
                    motor.motorSpeed = rightMotorSpeed / 10;
                    rightArmJoint.motor = motor;
                    rightArmJoint.useMotor = true;

                    // Left Arm
                    motor = leftArmJoint.motor;
                    motor.motorSpeed = leftMotorSpeed / 10;
                    leftArmJoint.motor = motor;
                    leftArmJoint.useMotor = true;
                }
            }
        }
    }

    void CheckStopped()
    {
        if (launching)
        {
            // && binds tighter than ||, so the launch ends either when the body is at rest with
            // both hands touching walls, or as soon as both hands grab, whatever the velocity.
            if (rb.velocity == Vector2.zero && (hand.collidingWithWall && hand1.collidingWithWall) || (hand.grabbing && hand1.grabbing))
            {
                launching = false;
            }
        }
    }

    /// <summary>
    /// power is about 0 to 1 from Launch and direction is in degrees, 0 pointing right. Each call
    /// counts a jump in GameStatus, sets the velocity directly and releases every grab.
    /// </summary>
    public void Jump(float power, float direction)
    {
        float fallDist = 0.5f;

        gameStatus.AddJump();
        Debug.Log("(launch) Launching with a power value of " + power + ", and a direction of " + direction);

        endHeight = transform.position.y;
        
        // A fall is counted when this launch starts more than 0.5 units below where the previous
        // one started.
        if(endHeight < startHeight - fallDist)
        {
            gameStatus.AddFall();
            Debug.Log("(stats) Last jump was a fall");
        }

        rb.velocity = power * powerMultiplier * new Vector2(Mathf.Cos(direction * Mathf.Deg2Rad), Mathf.Sin(direction * Mathf.Deg2Rad));
        launching = true;

        FullUngrab();

        // Stores the height at launch for the next call's fall check.
        startHeight = transform.position.y;
    }

    void BreakGrab()
    {
        float grabLength = 2f;

        // Skipped while charging, since the head preview and the hand jumps move things around
        // then.
        if (grabbing && !startingLaunch)
        {
            // Only realHand's distance from the body is measured; past 2 units, only hand is
            // released.
            if (Vector2.Distance(transform.position, realHand.transform.position) > grabLength)
            {
                Ungrab(hand);
                Debug.Log("hand is to far and will break. Distance = " + Vector2.Distance(transform.position, realHand.transform.position));
            }
        }
    }
}
