/*
 * Drives the animator's playerNear flag from this object's trigger: false at start, true when any
 * collider enters, false when one leaves.
 */
using UnityEngine;

public class Popper : MonoBehaviour
{
    [SerializeField] Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator.SetBool("playerNear", false);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        animator.SetBool("playerNear", true);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        animator.SetBool("playerNear", false);
    }
}
