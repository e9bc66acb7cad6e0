/*
 * Shows a button prompt while the player stands in its trigger and, when the named input is
 * pressed with the prompt showing and the game unpaused, starts the DialogueSystem conversation
 * given by level, scene and number. Leaving the trigger starts a short coroutine that hides the
 * prompt, and staying cancels it, so a brief exit does not make the prompt flicker. While the
 * dialogue box is open the player's horizontal speed is held at zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Signboard : MonoBehaviour
{
    [Header("Dialogue Properties")]
    [SerializeField]
    private string level;

    [SerializeField]
    private int scene;

    [SerializeField]
    private int number;

    [SerializeField]
    private string inputName;

    [SerializeField]
    private GameObject buttonPrompt;

    [SerializeField]
    private IEnumerator enumerator;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnDisable()
    {
    }

    void Update()
    {
        if (GameManager.RwGetButtonDown(inputName))
        {
            if (!GameManager.instance.isPaused)
            {
                // The prompt's visibility is the gate: hiding it first means further presses
                // during the dialogue do nothing, and the stay handler will not show it again
                // while the box is open.
                if (buttonPrompt.activeSelf)
                {
                    // disables button prompt
                    buttonPrompt.SetActive(false);

                    DialogueSystem.instance.level = level;
                    DialogueSystem.instance.scene = scene;
                    DialogueSystem.instance.number = number;
                    DialogueSystem.instance.StartDialogue();
                }
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            // stops disable button prompt
            if (enumerator != null)
            {
                StopAllCoroutines();

                enumerator = null;
            }

            // starts button prompt
            if (!DialogueSystem.instance.dialogueBox.activeSelf && !buttonPrompt.activeSelf)
            {
                buttonPrompt.SetActive(true);
            }

            if(DialogueSystem.instance.dialogueBox.activeSelf)
            {
                if(GameManager.instance.player.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    GameManager.instance.player.animator.Play("Idle");
                }

                if (GameManager.instance.player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    GameManager.instance.player.animator2.Play("Idle");
                }

                // Set on every stay frame, so the player cannot walk while the dialogue box is
                // open.
                GameManager.instance.player.Speed.x = 0;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            // Restart the coroutine
            enumerator = DisableButtonPrompt();
            StartCoroutine(enumerator);
        }
    }

    private IEnumerator DisableButtonPrompt()
    {
        // Waits 0.1 s before hiding; OnTriggerStay2D stops this coroutine if the player is back in
        // the trigger by then.
        yield return new WaitForSeconds(0.1f);

        if(buttonPrompt.activeSelf)
        {
            buttonPrompt.SetActive(false);
        }

        enumerator = null;
    }
}
