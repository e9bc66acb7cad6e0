/*
 * Turns this trigger into a slow-motion prompt. While the player stays inside, Time.timeScale is
 * held at timeScale and LateUpdate shows promptImage. Pressing inputName at that speed, while the
 * game is not paused, restores originalTimeScale and disables this component and the prompt. It
 * also switches the configured scripts and objects on or off. isPlayerInside is shared between the
 * trigger callbacks and LateUpdate, and this.enabled acts as a one-shot latch.
 */
using UnityEngine;

public class QuickTimeEvent : MonoBehaviour
{
    [SerializeField] private bool promptDisabledAfterTrigger = true;
    [SerializeField] private bool isPromptDisabled = false;

    [SerializeField] private bool isPlayerInside = false;

    [SerializeField] private string inputName;

    [SerializeField] private float timeScale = 0.5f;
    [SerializeField] private float originalTimeScale = 1;

    [SerializeField] private GameObject promptImage;
    [SerializeField] private MonoBehaviour[] scriptsToEnable;
    [SerializeField] private MonoBehaviour[] scriptsToDisable;
    [SerializeField] private GameObject[] gameObjectsToEnable;
    [SerializeField] private GameObject[] gameObjectsToDisable;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    private void LateUpdate()
    {
        if (isPlayerInside)
        {
            // The press counts only while time runs at exactly the slowed value, e.g. 0.5, so
            // input before the trigger has slowed time is ignored.
            if (GameManager.RwGetButtonDown(inputName) && !GameManager.instance.isPaused && Time.timeScale == timeScale)
            {
                Time.timeScale = originalTimeScale;
                // Disabling stops LateUpdate, but Unity still sends trigger messages to a disabled
                // MonoBehaviour, which is why both trigger handlers check this.enabled.
                this.enabled = false;
                promptImage.SetActive(false);

                if (promptDisabledAfterTrigger)
                {
                    isPromptDisabled = true;
                }
                else
                {
                    isPromptDisabled = false;
                }

                // Enable lists are applied before disable lists, so a script or object listed in
                // both ends up off.
                foreach (MonoBehaviour script in scriptsToEnable)
                {
                    script.enabled = true;
                }

                foreach (GameObject go in gameObjectsToEnable)
                {
                    go.SetActive(true);
                }

                foreach (MonoBehaviour script in scriptsToDisable)
                {
                    script.enabled = false;
                }

                foreach (GameObject go in gameObjectsToDisable)
                {
                    go.SetActive(false);
                }
            }
            
            // Reshows the prompt on any frame where time is slowed, the prompt is hidden and it
            // has not been disabled by a trigger.
            if (Time.timeScale == timeScale && !promptImage.activeSelf && !isPromptDisabled)
            {
                promptImage.SetActive(true);
                return;
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject && this.enabled == true)
        {
            isPlayerInside = true;
            
            // Slowing is reapplied on every stay frame, so anything else changing the time scale
            // is overridden while the player remains inside.
            if (Time.timeScale != timeScale)
            {
                Time.timeScale = timeScale;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // The flag clears only if time is no longer at the slowed value; leaving while still at
        // 0.5 keeps isPlayerInside true.
        if (collision.gameObject == GameManager.instance.player.gameObject && this.enabled == true && Time.timeScale != timeScale)
            isPlayerInside = false;
    }
}
