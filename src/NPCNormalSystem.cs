/*
 * Shows a button prompt while the player is inside this object's trigger. Each press of the
 * configured input, while the prompt is visible and the game is not paused, plays the next
 * dialogue entry in a cycle from 1 to numOfDialogue. A press also reports an NPC achievement when
 * achievements are enabled. Leaving the trigger hides the prompt after 0.1 seconds unless the
 * player comes back before then.
 */
using System.Collections;
using UnityEngine;

public class NPCNormalSystem : MonoBehaviour
{
    [SerializeField] private int dialogue_ctr = 0; 
    /// <summary>
    /// This is the last entry number in the cycle. With 3, presses play 1, 2, 3, 1 and so on. With
    /// 0 or less, every press plays entry 1.
    /// </summary>
    [SerializeField] private int numOfDialogue = 0; 
    [Header("Dialogue Properties")]
    [SerializeField] private string level;
    [SerializeField] private int scene;
    [SerializeField] private int number = 0;
    [SerializeField] private string inputName;

    [SerializeField] private GameObject buttonPrompt;

    [SerializeField] private IEnumerator enumerator;

    [Header("Achievement Properties")]
    [SerializeField] private string npcLevel;
    [SerializeField] private int npcId;

    void Start()
    {
        dialogue_ctr = 1;
    }

    void Update()
    {
        if((GameManager.RwGetButtonDown(inputName) && !GameManager.instance.isPaused && buttonPrompt.activeSelf))
        {
            // The wrap check runs before use because the counter is incremented after each start.
            // For example, after entry 3 the counter is 4, which exceeds 3 and resets to 1.
            if (dialogue_ctr > numOfDialogue)
                dialogue_ctr = 1;

            number = dialogue_ctr; 
            buttonPrompt.SetActive(false);
            DialogueSystem.instance.level = level;
            DialogueSystem.instance.scene = scene;
            DialogueSystem.instance.number = number;
            DialogueSystem.instance.StartDialogue();
            dialogue_ctr++;

            if(GameManager.instance.achievementManager != null && GameManager.instance.isUsingAchievements)
                GameManager.instance.achievementManager.NpcAchievement(npcLevel, npcId);
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if(collision.gameObject == GameManager.instance.player.gameObject)
        {
            if(enumerator != null)
            {
                StopAllCoroutines();
                enumerator = null;
            }

            // The prompt is shown only while no dialogue box is open. That way it reappears once
            // the started dialogue closes.
            if(!DialogueSystem.instance.dialogueBox.activeSelf && !buttonPrompt.activeSelf)
                buttonPrompt.SetActive(true);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if(collision.gameObject == GameManager.instance.player.gameObject)
        {
            enumerator = DisableButtonPrompt();
            StartCoroutine(enumerator);
        }
    }

    /// <summary>
    /// After 0.1 seconds it hides the prompt and clears the handle, which lets OnTriggerStay2D skip
    /// cancelling.
    /// </summary>
    IEnumerator DisableButtonPrompt()
    {
        yield return new WaitForSeconds(0.1f);

        if(buttonPrompt.activeSelf)
            buttonPrompt.SetActive(false);

        enumerator = null;
    }
}
