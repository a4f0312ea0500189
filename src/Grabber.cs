using UnityEngine;

/// <summary>
/// One of the player's hands: each frame it looks for a wall on layers 10 and 11 within grabRadius
/// of the hand, and it holds the joints that Launcher uses to grab and latch.
/// </summary>
public class Grabber : MonoBehaviour
{
    public GameObject hand;
    public float grabRadius = 0.5f;
    public float originalGrabRadius;

    public bool grabbing = false;
    public bool collidingWithWall = false;
    public Rigidbody2D collidingWall;

    public Collider2D collider;
    public SpringJoint2D grabJoint;
    public FixedJoint2D grabFixedJoint;

    // Start is called before the first frame update
    void Start()
    {
        collider = GetComponent<Collider2D>();
        grabJoint = GetComponent<SpringJoint2D>();
        grabFixedJoint = GetComponent<FixedJoint2D>();
        // FullUngrab and Ungrab put this radius back after a latch widens it.
        originalGrabRadius = grabRadius;
    }

    // Update is called once per frame
    void Update()
    {
        int layerMask = 1 << 10 | 1 << 11;
        Collider2D wall = Physics2D.OverlapCircle(hand.transform.position, grabRadius, layerMask);

        collidingWithWall = wall != null;
        collidingWall = collidingWithWall ? wall.GetComponent<Rigidbody2D>() : null;
    }

    /// <summary>
    /// Lets the hand go of its wall before the body launches.
    /// </summary>
    public void Jump()
    {
        grabJoint.enabled = false;
        grabFixedJoint.enabled = false;
        grabbing = false;
    }
}
