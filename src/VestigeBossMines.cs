/*
 * Implements a mine that arms when enabled, starts a ReadyUp countdown when the player first stays
 * inside it, and kills any player staying inside once timeToActivate seconds have passed. The
 * countdown pauses during launch mode. A player respawn deactivates the mine, and re-enabling it,
 * as VestigeBossMinesHandler does, re-arms it through SetupMine.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(Collider2D))]
public class VestigeBossMines : MonoBehaviour
{
    [SerializeField] private bool isSet;
    [SerializeField] private bool isTriggered;
    [SerializeField] private bool isActivated;
    [SerializeField] private float timeToActivate;
    [SerializeField] private float activation_timer;

    // Start is called before the first frame update
    void Start()
    {

    }
    private void OnEnable() {
        if(gameObject.activeSelf) {
            StartCoroutine(AddListener());
        }

        SetupMine();
    }

    private void OnDisable() {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetMine);
    }

    IEnumerator AddListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetMine);
    }

    IEnumerator RemoveListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetMine);
    }

    void ResetMine() {
        gameObject.SetActive(false);
    }

    public void SetupMine()
    {
        activation_timer = timeToActivate;
        isSet = true;
        isTriggered = false;
        isActivated = false;
    }

    void Update()
    {
        if (isTriggered && !GameManager.instance.playerIsInLaunchMode)
        {
            // The mine fires once the timer drops below 0; for example 1.5 seconds of countdown
            // activates on the frame after 1.5 seconds have passed.
            if (activation_timer >= 0)
            {
                activation_timer -= Time.deltaTime;
            }
            else
            {
                isActivated = true;
                // Clearing isTriggered stops the countdown; ReadyUp doesn't replay, because the
                // activated branch in OnTriggerStay2D runs first.
                isTriggered = false;
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.GetComponent<Player>() == null)
        {
            return;
        }

        if (!isSet)
        {
            return;
        }

        if (isActivated)
        {
            if (collision.GetComponent<Player>() != null)
            {
                collision.GetComponent<Player>().Die();
            }
        }
        else
        {
            if (!isTriggered)
            {
                isTriggered = true;
                GetComponent<Animator>().Play("ReadyUp");
            }
        }
    }
}
