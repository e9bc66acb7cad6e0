/*
 * On the player's first entry, records how far the player has progressed and can teleport the
 * boss. It can also hand over waypoints from a VestigeBossChargeHandler on the same object and
 * flag an instant charge before putting the boss into Charge. A player respawn clears both trigger
 * flags. The boss entering can force its ChargeFallSwordStuck clip, and the boss leaving sets
 * isBossTriggered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class VestigeBossPlayerChargeTrigger : MonoBehaviour
{
    public int playerWayPointCount;
    [SerializeField] private VestigeBoss vestigeBoss;
    [SerializeField] private bool isInstantCharge;

    [SerializeField] private bool isTriggered;
    [SerializeField] private bool isTeleportOnTriggered;
    [SerializeField] private Transform teleportedPos;
    [SerializeField] private bool isBossFallSwordStuck;
    [SerializeField] private bool isBossTriggered;

    #region Dying

    void OnEnable() {
        if(gameObject.activeSelf) {
            StartCoroutine(AddListener());
        }

        ResetTrigger();
    }

    void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTrigger);
    }

    IEnumerator AddListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetTrigger);
    }

    IEnumerator RemoveListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTrigger);
    }

    void ResetTrigger() {
        isTriggered = isBossTriggered = false;
    }
    #endregion

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(!gameObject.activeSelf)
        {
            return;
        }

        if (collision.GetComponent<Player>() != null)
        {
            if (isTriggered)
            {
                return;
            }

            isTriggered = true;

            // ChargeAttackCoroutine compares this with the boss's waypoint counter to decide
            // whether the next charge comes quickly.
            vestigeBoss.playerWayPoint_ctr = playerWayPointCount;

            if (isTeleportOnTriggered)
            {
                // Going through Normal runs the current state's Exit, which halts any movement
                // that could pull the boss away after the teleport, and makes the later switch to
                // Charge run Charge_Enter again.
                vestigeBoss.ChangeState(VestigeBoss.States.Normal);
                vestigeBoss.transform.position = teleportedPos.position;
            }

            if (GetComponent<VestigeBossChargeHandler>() != null)
            {
                // Must come before the instant flag, since SetChargeWayPoints resets every flag to
                // false.
                vestigeBoss.SetChargeWayPoints(GetComponent<VestigeBossChargeHandler>().chargeWayPoints);
            }

            if (isInstantCharge)
            {
                print("isInstantCharge: " + playerWayPointCount);
                // Flags wpInstantCharge[playerWayPointCount] only when the count is at least 1;
                // for example 3 marks the fourth waypoint. The list needs more than
                // playerWayPointCount entries, or the indexer throws.
                if (playerWayPointCount - 1 >= 0)
                {
                    vestigeBoss.wpInstantCharge[playerWayPointCount] = true;
                }
            }

            // If the boss is already in Charge and was not teleported, this changes nothing and
            // the charge counters carry on.
            vestigeBoss.ChangeState(VestigeBoss.States.Charge);
        }

        if(collision.GetComponent<VestigeBoss>() != null)
        {
            if(isBossFallSwordStuck)
            {
                collision.GetComponent<VestigeBoss>().GetComponent<Animator>().Play("ChargeFallSwordStuck");
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.GetComponent<VestigeBoss>() != null)
        {
            if (!isBossTriggered)
            {
                isBossTriggered = true;
            }
        }
    }
}
