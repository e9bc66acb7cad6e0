/*
 * Sets ProCamera2D's IgnoreTimeScale on the main camera to isIgnoreTimeScale. It does this when a
 * filtered collider enters or stays in the trigger, or on enable if isTriggeredOnEnable is set.
 * The stay path fires once until ResetEvent runs. ResetEvent is hooked to the player respawn event
 * a frame after enable, and can also run on enable itself.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraIgnoreTimeScaleEvent : MonoBehaviour
{
    [SerializeField]
    private bool isResetOnEnable;
    /// <summary>
    /// Latch for the stay path. It is set to isIgnoreTimeScale, so when that is false, the stay
    /// path reapplies the setting on every physics step.
    /// </summary>
    [SerializeField]
    private bool isTriggered;
    [SerializeField]
    private bool isTriggeredOnEnable;
    [SerializeField]
    private bool isCutsceneTriggerTriggered;
    [SerializeField]
    private bool isIgnoreTimeScale = true;

    [Header("Trigger type")]
    [SerializeField]
    private bool isPlayerTriggered = true;

    void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
        if (isTriggeredOnEnable)
        {
            Camera.main.GetComponent<ProCamera2D>().IgnoreTimeScale = isIgnoreTimeScale;
        }
        if (isResetOnEnable)
        {
            ResetEvent();
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetEvent);
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetEvent);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetEvent);
    }

    void ResetEvent()
    {
        isTriggered = false;
    }

    /// <summary>
    /// Entry applies the setting on every entry, without consulting the isTriggered latch.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (enabled == false)
        {
            return;
        }

        if (isPlayerTriggered && collision.tag != "Player")
        {
            return;
        }

        // The two tag filters apply together, so with both flags set a collider must pass both
        // checks.
        if (isCutsceneTriggerTriggered && collision.tag != "CutsceneTrigger")
        {
            return;
        }

        Camera.main.GetComponent<ProCamera2D>().IgnoreTimeScale = isIgnoreTimeScale;
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (enabled == false)
        {
            return;
        }

        if (isPlayerTriggered && collision.tag != "Player")
        {
            return;
        }

        if (isCutsceneTriggerTriggered && collision.tag != "CutsceneTrigger")
        {
            return;
        }

        if (isTriggered)
        {
            return;
        }

        isTriggered = isIgnoreTimeScale;

        Camera.main.GetComponent<ProCamera2D>().IgnoreTimeScale = isIgnoreTimeScale;
    }
}
