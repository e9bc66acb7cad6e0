/*
 * Keeps a trigger range over a whale enemy that launches any actor inside it through the whale on
 * every physics step it stays, unless time or the whale is frozen.
 */
using UnityEngine;

public class WhaleBlowRange : MonoBehaviour {

    [SerializeField] private WhaleEnemy whaleEnemy;

    void Awake() {
        GetComponent<Collider2D>().isTrigger = true;
        if (whaleEnemy == null) {
            whaleEnemy = GetComponentInParent<WhaleEnemy>();
        }
    }

    void OnTriggerStay2D(Collider2D collision) {
        if (!gameObject.activeSelf || GameManager.instance.isTimeFrozen || whaleEnemy.isIonFrozen) {
            return;
        }

        if (collision.GetComponent<Actor>() != null) {
            //the player is not launched while dashing
            if (collision.gameObject == GameManager.instance.player.gameObject && GameManager.instance.player.fsm.State == 
                Player.States.Dash) {
                return;
            }

            // A bomb caught in the blast loses its thrown state before being launched.
            if (collision.GetComponent<EMPBomb>() != null) {
                collision.GetComponent<EMPBomb>().isThrown = false;
            }

            whaleEnemy.BlowholeLaunch(collision.GetComponent<Actor>());
        }
    }
}
