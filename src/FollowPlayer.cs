using UnityEngine;

/// <summary>
/// On the main camera: while following, moves the camera to the player's position plus the offset.
/// </summary>
public class FollowPlayer : MonoBehaviour
{
    [SerializeField] Vector3 offset = new Vector3(0, 0, -10);
    // Each frame the camera closes deltaTime / moveTime of the way there; 0 moves it at once.
    [SerializeField] float moveTime = 0;

    bool following = false;
    Launcher player;

    // Start is called before the first frame update
    void Start()
    {
        player = FindObjectOfType<Launcher>();
    }

    // Update is called once per frame
    void Update()
    {
        if (following)
        {
            Vector3 target = player.transform.position + offset;
            transform.position = moveTime > 0 ? Vector3.Lerp(transform.position, target, Time.deltaTime / moveTime) : target;
        }
    }

    public void SetFollow(bool follow)
    {
        following = follow;
    }

    public void SetTarget(Vector3 offset, float moveTime)
    {
        this.offset = offset;
        this.moveTime = moveTime;
    }
}
