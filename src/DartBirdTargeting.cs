/*
 * Starts the linked bird's charge on every physics step that the player or the vi object stays
 * inside this trigger. It ignores the bird's own collider and a player whose ghost state differs
 * from the bird's.
 */
using UnityEngine;

public class DartBirdTargeting : MonoBehaviour
{
    [SerializeField] private DartBird dartBird;

    private void OnTriggerStay2D(Collider2D collision)
    {
        if(!gameObject.activeSelf) return;

        if(collision.gameObject == dartBird.gameObject) return;

        if(collision.gameObject == GameManager.instance.player.gameObject)
        {
            if(dartBird.isGhost != GameManager.instance.player.isGhost) return;

            dartBird.ChargeUp();
        }

        if(GameManager.instance.vi != null)
            if(collision.gameObject == GameManager.instance.vi.gameObject)
            {
                dartBird.ChargeUp();
            }
    }
}
