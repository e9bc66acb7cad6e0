/*
 * Sets the animator's "Flinch" bool true when a Player-tagged collider enters the trigger and
 * false when one leaves or either public stop method is called. playerEntered keeps repeated
 * entries from setting it again until an exit.
 */
using UnityEngine;

public class FlinchStopper : MonoBehaviour
{
    public Animator animObj;
    private bool playerEntered;
    // Start is called before the first frame update
    void Start()
    {
        // GetComponent is called on the assigned animator's own object, so the field must already
        // be set in the inspector.
        animObj = animObj.GetComponent<Animator>();
    }

    private void FixedUpdate()
    {
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Player" && playerEntered == false)
        {
            animObj.SetBool("Flinch", true);
            playerEntered = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            animObj.SetBool("Flinch", false);
            playerEntered = false;
        }
    }

    public void StopFlinch()
    {
        animObj.SetBool("Flinch", false);
    }

    public void StopFlinchFalse()
    {
        animObj.SetBool("Flinch", false);
    }
}
