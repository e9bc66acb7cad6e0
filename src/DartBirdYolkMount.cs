/*
 * Decides when the player boards or leaves the linked yolk from trigger contacts with the player's
 * collider. While the yolk is unridden, a staying player mounts unless dashing, wall running or
 * swimming, in a different ghost state, or moving vertically opposite to the yolk. While ridden,
 * entering any of those three states dismounts, as does the player's collider leaving the trigger.
 */
using UnityEngine;

public class DartBirdYolkMount : MonoBehaviour
{
    [SerializeField] private DartBirdYolk dartBirdYolk;

    private void OnTriggerStay2D(Collider2D collision) //for trigger passthrough 
    {
        if(dartBirdYolk.player == null)
        {
            if(collision == GameManager.instance.player.myCollider)
            {
                if(GameManager.instance.player.fsm.State == Player.States.Dash
                    || GameManager.instance.player.fsm.State == Player.States.WallRun
                    || GameManager.instance.player.fsm.State == Player.States.Swimming
                )
                {
                    return;
                }

                if(GameManager.instance.player.isGhost != dartBirdYolk.isGhost) return;

                //speed checker for mounting
                if( (GameManager.instance.player.Speed.y > 0 && dartBirdYolk.Speed.y < 0) ||
                    (GameManager.instance.player.Speed.y < 0 && dartBirdYolk.Speed.y > 0)) return;

                // Only strictly opposite vertical speeds block mounting, so a zero speed on either
                // side passes. Mount places the player on top and starts the slide in the player's
                // facing.
                dartBirdYolk.Mount(GameManager.instance.player);
            }
        }
        else
        {
            //check for dash to turn off non dash mount 
            if(GameManager.instance.player.fsm.State == Player.States.Dash
                || GameManager.instance.player.fsm.State == Player.States.WallRun
                || GameManager.instance.player.fsm.State == Player.States.Swimming
            )
            {
                dartBirdYolk.Mount(null);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if(dartBirdYolk.player != null)
        {
            if(collision == GameManager.instance.player.myCollider)
            {
                dartBirdYolk.Mount(null);
            }
        }
    }
}
