/*
 * Turns a 2D trigger zone into the start line of a time battle. While the player's collider stays
 * inside, the zone keeps setting the manager's timer and cancels any pending start. When the
 * player leaves, the timer starts after 0.1 seconds and the zone latches until the player respawn
 * event clears its flags. Entering the zone also gives the player this zone's exit portal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]

public class TimeBattleTrigger : MonoBehaviour
{
    [SerializeField] TimeBattleManager timeBattleManager;
    [SerializeField] Portal targetViExitPortal;

    //Leave this as 0 to use the duration preset instead.
    [SerializeField] float timerDuration;
    [SerializeField] TimeBattleManager.TimeBattleDuration timerDurationPreset;
    [SerializeField] bool isTriggeredSet;
    [SerializeField] bool isTriggeredStart;
    [SerializeField] bool isAnimationPlayed;
    [SerializeField] Animator animator;
    /// <summary>
    /// Handle of the pending delayed start, kept so OnTriggerStay2D can stop it.
    /// </summary>
    [SerializeField] IEnumerator enumerator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTriggered);
    }

    IEnumerator AddListener()
    {
        // Because of this one-frame wait, the respawn subscription takes effect on the frame after
        // enabling, not during OnEnable.
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetTriggered);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTriggered);
    }

    /// <summary>
    /// Clearing the latch lets the same zone arm and start the battle again after a respawn.
    /// </summary>
    void ResetTriggered()
    {
        isTriggeredSet = false;
        isTriggeredStart = false;
        isAnimationPlayed = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (timeBattleManager.isTimeStarted && isAnimationPlayed == false)
        {
            isAnimationPlayed = true;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            if (targetViExitPortal != null)
            {
                GameManager.instance.player.viPortal = targetViExitPortal;
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        print("stay 1 collision  " + collision.gameObject.name);
        if (gameObject.activeSelf == false || DialogueSystem.instance.isInCutscene || isTriggeredStart)
            return;

        print("stay 2 collision  " + collision.gameObject.name);
        if (collision.gameObject == GameManager.instance.player.myCollider.gameObject)
        {
            // A stay during the 0.1-second delay cancels the pending start, so the timer starts
            // only once the player leaves and stays out.
            if (enumerator != null)
            {
                print("Stop Coroutine TBT");
                StopCoroutine(enumerator);
                enumerator = null;
                isTriggeredStart = false;
            }
            // For example, timerDuration 0 uses the preset, while 30 passes 30 seconds straight to
            // SetTimer.
            if (timerDuration == 0)
            {
                timeBattleManager.SetTimer(timerDurationPreset);
            }
            else
            {
                timeBattleManager.SetTimer(timerDuration);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        print("exit 1 collision  " + collision.gameObject.name);
        if (isTriggeredStart || gameObject.activeSelf == false)
            return;

        print("exit 2 collision  " + collision.gameObject.name);
        if (collision.gameObject == GameManager.instance.player.myCollider.gameObject)
        {
            print("Start Coroutine TBT");
            enumerator = StartTimerCoroutine();
            StartCoroutine(enumerator);
        }
    }

    IEnumerator StartTimerCoroutine() {
        yield return new WaitForSeconds(0.1f);
        // Latched before starting, so later stay and exit calls return early until respawn.
        isTriggeredStart = true;
        timeBattleManager.StartTimer();
        enumerator = null;
    }
}
