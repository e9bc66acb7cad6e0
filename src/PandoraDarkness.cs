/*
 * Keeps this object at the x offset it had from followTarget at Start, moving only when the target
 * passes its farthest recorded x, and kills any Player entering its trigger.
 */
using UnityEngine;

public class PandoraDarkness : MonoBehaviour
{
    [SerializeField]
    private Transform followTarget;
    [SerializeField]
    private Vector2 targetPrevLoc;
    [SerializeField]
    private Vector2 followOffset;

    void Start()
    {
        followOffset = (Vector2) followTarget.position - (Vector2)transform.position;
    }

    private void Update()
    {  
        if (followTarget.transform.position.x > targetPrevLoc.x)
        {
            transform.position = new Vector2(followTarget.position.x - followOffset.x, transform.position.y);
            targetPrevLoc = followTarget.transform.position;
        }  
    }

    /// <summary>
    /// Re-snaps to the offset and records the target's current position, so after a respawn the
    /// forward-only check starts from there.
    /// </summary>
    public void ResetPosition()
    {
        transform.position = new Vector2(followTarget.position.x - followOffset.x, transform.position.y);
        targetPrevLoc = followTarget.transform.position;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.GetComponent<Player>() != null)
        {
            collision.GetComponent<Player>().Die();
        }
    }
}
