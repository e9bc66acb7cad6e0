/*
 * When something enters the boss's eating trigger, a Stage5Enemy or the player is killed, and a
 * glowbug bomb or blast stuns the boss; a bomb also spawns its blast before being deactivated.
 * Each check is separate, so one collider can match several.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class GluttonyEatCollider : MonoBehaviour
{
    [SerializeField] private SpectreBoss spectreBoss;


    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!gameObject.activeSelf || !spectreBoss.gameObject.activeSelf)
            return;

        if (collision.GetComponent<Stage5Enemy>() != null)
        {
            collision.GetComponent<Stage5Enemy>().Die();
        }

        if (collision.GetComponent<Player>() != null)
        {
            collision.GetComponent<Player>().Die();
        }

        if (collision.GetComponent<GlowbugBomb>() != null)
        {
            spectreBoss.StunBoss();
            collision.GetComponent<GlowbugBomb>().SpawnBombBlast();
            collision.gameObject.SetActive(false);
        }

        if (collision.GetComponent<GlowbugBlast>() != null)
        {
            spectreBoss.StunBoss();
        }
    }
}
