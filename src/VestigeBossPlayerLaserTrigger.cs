/*
 * Fires once per arming when the player enters: it turns the boss to a set facing, then either
 * starts the laser sequence with its teleport, start and end points and move time, or ends the
 * laser attack at a charge position. Enabling rearms it, and so does the game manager's player
 * respawn event, which it subscribes to one frame after enabling and leaves on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VestigeBossPlayerLaserTrigger : MonoBehaviour {

    [Header("VestigeBoss Properties")]
    [SerializeField] private VestigeBoss vestigeBoss;

    [Header("VestigeBossPlayerLaserTrigger Properties")]
    [SerializeField] private bool isTriggered;
    /// <summary>
    /// Chooses the branch on entry: true calls LaserSetup, false calls LaserAttackEnd.
    /// </summary>
    [SerializeField] private bool isStartingTrigger;
    [SerializeField] private Transform teleportedPos;
    [SerializeField] private Transform laserStartPos;
    [SerializeField] private Transform laserEndPos;
    [SerializeField] private float timeToMove;
    [SerializeField] private Transform startChargePos;
    [SerializeField] private Facings facingDir = Facings.Right;

    void OnEnable() {
        if (gameObject.activeSelf) {
            StartCoroutine(AddListener());
        }
        ResetTrigger();
    }

    private void OnDisable() {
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
        isTriggered = false;
    }

    void OnTriggerEnter2D(Collider2D collision) {
        if (!gameObject.activeSelf) {
            return;
        }

        if (collision.GetComponent<Player>() != null) {
            // Re-entry does nothing until ResetTrigger clears the flag.
            if (isTriggered) {
                return;
            }

            isTriggered = true;
            vestigeBoss.SetFacingDirection(facingDir);

            if (isStartingTrigger) {
                vestigeBoss.LaserSetup(teleportedPos.position, laserStartPos.position, laserEndPos.position, timeToMove);
            }
            else {
                vestigeBoss.LaserAttackEnd(startChargePos.position);
            }
        }
    }
}
