/*
 * Kills the linked Stage5Enemy when this hitbox enters a KillBox trigger, unless it is a Glowbug
 * in the Young state with a stickPlayer set.
 */
using UnityEngine;

public class EnemyHitBox : MonoBehaviour
{
    public Stage5Enemy stage5Enemy;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (collision.GetComponent<KillBox>())
        {
            if(stage5Enemy.GetComponent<Glowbug>() != null && stage5Enemy.GetComponent<Glowbug>().fsm.State == Stage5Enemy.States.Young && stage5Enemy.GetComponent<Glowbug>().stickPlayer != null)
            {
                return;
            }
            stage5Enemy.Die();
        }
    }
}
