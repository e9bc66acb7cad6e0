/*
 * While a collider on the player layer stays in range, refills air bubbles and calls PopAirBubble
 * on this whale. This happens for the player directly when their ghost states match, or for the
 * player field of another WhaleEnemy on that layer.
 */
using UnityEngine;

public class WhalePufferRange : MonoBehaviour
{
    [SerializeField] WhaleEnemy whaleEnemy;

    private void Awake()
    {
        GetComponent<Collider2D>().isTrigger = true;

        if (whaleEnemy == null) whaleEnemy = GetComponentInParent<WhaleEnemy>();
    }
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf) return;

        if (collision.gameObject.layer == GameManager.instance.player_layer_value)
        {
            if (collision.gameObject == GameManager.instance.player.gameObject)
            {
                // A ghost-state mismatch skips the refill.
                if (whaleEnemy.isGhost != GameManager.instance.player.isGhost) return;

                GameManager.instance.player.RefillAirBubbles();
                whaleEnemy.PopAirBubble();
            }

            // Checked separately from the player case, so a WhaleEnemy on the player layer refills
            // its own player's bubbles.
            if (collision.GetComponent<WhaleEnemy>() != null)
            {
                collision.GetComponent<WhaleEnemy>().player.RefillAirBubbles();
                whaleEnemy.PopAirBubble();
            }
        }
    }
}
