/*
 * Opens a portal sequence once, when the linked trigger's recorded player stands still inside this
 * area. It plays that player's OpenPortal animation and starts two chained countdowns in Update.
 * After portalDuration the portal object is shown, then after exitPortalDuration the exit portal
 * is activated. A player respawn event clears all flags and hides both portals so the sequence can
 * run again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TimeBattleViPortalTrigger : MonoBehaviour
{
    [SerializeField]
    private TimeBattleRecordTrigger timeBattleRecordTrigger;

    [SerializeField]
    private GameObject portal;

    [SerializeField]
    private TimeBattleViPortalExit portalExit;

    [SerializeField]
    private float portal_timer;

    [SerializeField]
    private float portalDuration;

    [SerializeField]
    private bool isPortalOpen;

    [SerializeField]
    private float exitPortal_timer;

    [SerializeField]
    private float exitPortalDuration;

    [SerializeField]
    private bool isExitPortalOpen;

    [SerializeField]
    private bool isActivated;

    private void Awake()
    {

    }

    private void OnEnable()
    {
        if (gameObject.activeSelf)
            StartCoroutine(AddListener());
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetProperties);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);
    }


    private void ResetProperties()
    {
        // Clearing isActivated lets the next stop inside the area restart the sequence.
        isPortalOpen = isActivated = isExitPortalOpen = false;
        portal.SetActive(false);

        if (portalExit != null)
            portalExit.gameObject.SetActive(false);
    }

    private void Update()
    {
        // The exit countdown starts only when the first one ends, so the exit appears about
        // portalDuration + exitPortalDuration after activation. For example, 1 s + 0.5 s gives
        // about 1.5 s, rounded to whole frames.
        if (isPortalOpen)
        {
            if (portal_timer > 0)
            {
                portal_timer -= Time.deltaTime;
            }
            else
            {
                portal.gameObject.SetActive(true);
                isPortalOpen = false;
                exitPortal_timer = exitPortalDuration;
                isExitPortalOpen = true;
            }
        }

        if (isExitPortalOpen)
        {
            if (exitPortal_timer > 0)
            {
                exitPortal_timer -= Time.deltaTime;
            }
            else
            {
                
                if (portalExit != null)
                    portalExit.gameObject.SetActive(true);
                isExitPortalOpen = false;
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (isActivated)
        {
            return;
        }

        // Speed must equal the zero vector exactly. During replay Speed is copied from the
        // recorded data, so a recorded sample must itself be zero.
        if (collision.transform == timeBattleRecordTrigger.recordedPlayer.transform && timeBattleRecordTrigger.recordedPlayer.Speed == Vector2.zero)
        {
            timeBattleRecordTrigger.recordedPlayer.animator.Play("OpenPortal");
            portal_timer = portalDuration;
            isPortalOpen = true;
            isActivated = true;
        }
    }
}
