/*
 * Marks any GhostActor inside this 2D trigger as in the death zone and clears the mark when it
 * leaves.
 */
using UnityEngine;

public class DeathZone : MonoBehaviour
{
    private void OnTriggerStay2D(Collider2D collision)
    {
        GhostActor ghostActor = collision.GetComponent<GhostActor>();
        if(ghostActor != null)
        {
            ghostActor.SetIsInDeathZone(true);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        GhostActor ghostActor = collision.GetComponent<GhostActor>();
        if (ghostActor != null)
        {
            ghostActor.SetIsInDeathZone(false);
            // Leaving the zone kills an actor that is still a ghost.
            if (ghostActor.isGhost)
            {
                ghostActor.GhostDeath();
            }
        }
    }
}
