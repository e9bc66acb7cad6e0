/*
 * A trigger range on a whale that decides, while the player is inside it, whether this whale is
 * offered as the player's mount. Each physics step it ignores frozen whales and players who are
 * dead, riding or spinning. A ghost-state mismatch withdraws the offer. Otherwise the whale
 * becomes the player's targetMount, unless the player already targets a different mount, in which
 * case the nearer of the two wins. Leaving the range calls Mount(null) and clears targetMount.
 */
using UnityEngine;

public class WhaleMountRange : MonoBehaviour
{
    [SerializeField] WhaleEnemy whaleEnemy;

    private void Awake()
    {
        // Forced to a trigger so the stay and exit callbacks fire.
        GetComponent<Collider2D>().isTrigger = true;

        if (whaleEnemy == null) whaleEnemy = GetComponentInParent<WhaleEnemy>();
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf) return;

        if (whaleEnemy.isIonFrozen) return;

        // Acts only while the whale's player field is null.
        if (collision.gameObject == GameManager.instance.player.gameObject && whaleEnemy.player == null)
        {
            if (GameManager.instance.player.isDead || GameManager.instance.player.fsm.State == Player.States.Riding || GameManager.instance.player.isSpinning) return;

            if(GameManager.instance.player.isGhost != whaleEnemy.isGhost)
            {
                // Withdraws the offer only if this whale is the current target.
                if (GameManager.instance.player.targetMount != null && GameManager.instance.player.targetMount == whaleEnemy)
                {
                    // Cleared first so the whale no longer offers riding to this player.
                    whaleEnemy.Mount(null);

                    if (!GameManager.instance.player.isSpinningPrompt)
                        whaleEnemy.ridePrompt.SetActive(false);
                    else
                    {
                        whaleEnemy.ridePrompt.SetActive(false);
                        whaleEnemy.Mount(null);
                    }
                }

                return;
            }

            // Claims the target when the player has none, so the next check takes the same-whale
            // branch.
            if (GameManager.instance.player.targetMount == null)
                GameManager.instance.player.targetMount = whaleEnemy;

            if (GameManager.instance.player.targetMount != null)
            {
                if (GameManager.instance.player.targetMount == whaleEnemy)
                {
                    // While the spinning prompt is shown, the ride prompt is hidden and Mount gets
                    // null instead of the player.
                    if (!GameManager.instance.player.isSpinningPrompt)
                        whaleEnemy.Mount(GameManager.instance.player);
                    else
                    {
                        whaleEnemy.ridePrompt.SetActive(false);
                        whaleEnemy.Mount(null);
                    }
                }
                else
                {
                    // Cases when there is multiple mounts in area ex: 2 Jetbikes
                    // Mounting on the closest Mount in distance from player

                    if (Vector2.Distance(GameManager.instance.player.targetMount.transform.position, GameManager.instance.player.transform.position) > Vector2.Distance(GameManager.instance.player.transform.position, whaleEnemy.transform.position))
                    {
                        GameManager.instance.player.targetMount.Mount(null);
                        GameManager.instance.player.targetMount = whaleEnemy;

                        if (!GameManager.instance.player.isSpinningPrompt)
                            whaleEnemy.Mount(GameManager.instance.player);
                        else
                        {
                            whaleEnemy.ridePrompt.SetActive(false);
                            whaleEnemy.Mount(null);
                        }
                    }
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!gameObject.activeSelf) return;

        // Only the whale that is the player's current target gets cleared, so leaving one of two
        // overlapping ranges leaves the other target alone.
        if (collision.gameObject == GameManager.instance.player.gameObject && GameManager.instance.player.targetMount == whaleEnemy)
        {
            // Leaving the range clears the target mount
            whaleEnemy.Mount(null);
            GameManager.instance.player.targetMount = null;
        }
    }
}
