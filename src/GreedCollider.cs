/*
 * While the boss is in its Greed state, this trigger hands entering targets to Grab: a living
 * player, a mobile Stage5Enemy, a RhinoEnemy, an EMPBomb, or any projectile except an AgeShot.
 * Only entry is checked, so something already inside when Greed begins is not grabbed.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class GreedCollider : MonoBehaviour
{
    [SerializeField] private SpectreBoss spectreBoss;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!gameObject.activeSelf || !spectreBoss.gameObject.activeSelf)
            return;

        if (collision.tag == "Player")
        {
            // A collider tagged Player must carry a Player component. This return, like the
            // immobile and AgeShot returns below, ends the whole call and skips every later check
            // for that collider.
            if (collision.GetComponent<Player>().isDead)
                return;

            if (spectreBoss.fsm.State == SpectreBoss.States.Greed)
            {
                spectreBoss.Grab(collision.gameObject);
            }
        }

        if (collision.GetComponent<Stage5Enemy>() != null)
        {
            if (collision.GetComponent<Stage5Enemy>().isImmobile)
                return;

            if (spectreBoss.fsm.State == SpectreBoss.States.Greed)
            {
                spectreBoss.Grab(collision.gameObject);
            }
        }

        if (collision.GetComponent<RhinoEnemy>() != null)
        {
            if (spectreBoss.fsm.State == SpectreBoss.States.Greed)
            {
                spectreBoss.Grab(collision.gameObject);
            }
        }

        if (collision.GetComponent<EMPBomb>() != null)
        {
            if (spectreBoss.fsm.State == SpectreBoss.States.Greed)
            {
                spectreBoss.Grab(collision.gameObject);
            }
        }

        if (collision.GetComponent<ProjectileShot>() != null)
        {
            if (collision.GetComponent<AgeShot>())
                return;
            if (spectreBoss.fsm.State == SpectreBoss.States.Greed)
            {
                spectreBoss.Grab(collision.gameObject);
            }
        }
    }
}
