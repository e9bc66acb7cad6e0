/*
 * Checks all listed flags against the progress data and, if every one matches, switches the listed
 * scripts and objects on or off a frame later; if any check fails, this component disables itself.
 * Checks run on enable, when a Player enters the trigger, or on the first Player trigger stay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlagChecking : MonoBehaviour
{
    [SerializeField] private List<Flag> flags;

    [SerializeField] private bool onGameObjectEnable;
    [SerializeField] private bool onTriggerEntered;
    [SerializeField] private bool onTriggerStay;
    [SerializeField] private bool isTriggered;
    [SerializeField] private MonoBehaviour[] scriptsToEnable;
    [SerializeField] private MonoBehaviour[] scriptsToDisable;
    [SerializeField] private GameObject[] gameObjectsToEnable;
    [SerializeField] private GameObject[] gameObjectsToDisable;
    [SerializeField] private IEnumerator FlagTriggerIEnum;
    private void OnEnable()
    {
        if (onGameObjectEnable)
        {
            CheckFlag();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!onTriggerEntered)
        {
            return;
        }
        if (collision.GetComponent<Player>() != null)
        {
            CheckFlag();
        }
    }

    /// <summary>
    /// isTriggered is set only for a staying player collider, so the first player uses up the
    /// single check.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!onTriggerStay)
        {
            return;
        }

        if (collision.GetComponent<Player>() == null)
        {
            return;
        }

        if (!isTriggered)
        {
            isTriggered = true;
        }
        else
        {
            return;
        }

        if (collision.GetComponent<Player>() != null)
        {
            CheckFlag();
        }
    }

    public void CheckFlag()
    {
        // Stops at the first mismatch; an empty flag list leaves value false, so the component
        // disables itself instead of triggering.
        bool value = false;
        foreach (var flag in flags)
        {
            value = GameManager.instance.progressDataSystem.CheckFlag(flag.name, flag.value);
            print("CheckFlag " + value);
            if (value == false)
            {
                break;
            }
        }
        if (value == true)
        {
            FlagTrigger();
        }
        else
        {
            enabled = false;
        }
    }

    private void FlagTrigger()
    {
        // FlagTriggerIEnum stays non-null while a run is pending, so repeated checks in the same
        // frame start one coroutine; clearing it at the end lets a later check run again.
        if (FlagTriggerIEnum == null)
        {
            FlagTriggerIEnum = FlagTriggerCoroutine();
            StartCoroutine(FlagTriggerIEnum);
        }
    }

    IEnumerator FlagTriggerCoroutine()
    {
        yield return null;
        foreach (var script in scriptsToEnable)
        {
            script.enabled = true;
        }
        foreach (var go in gameObjectsToEnable)
        {
            go.SetActive(true);
        }

        // Disabling runs after enabling, so an item listed in both places ends up disabled.
        foreach (var script in scriptsToDisable)
        {
            script.enabled = false;
        }
        foreach (var go in gameObjectsToDisable)
        {
            go.SetActive(false);
        }
        FlagTriggerIEnum = null;
    }
}
