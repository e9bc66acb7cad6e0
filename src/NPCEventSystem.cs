/*
 * Shows a button prompt while the player stands in this object's trigger, and starts a dialogue
 * when the player presses the configured input while the prompt is visible. The dialogue number
 * comes from a counter that only outside callers change, so the same entry replays until another
 * script advances or sets it. Leaving the trigger hides the prompt after a short delay. Staying in
 * the trigger cancels that delay.
 */
using System.Collections;
using UnityEngine;

public class NPCEventSystem : MonoBehaviour
{
    /// <summary>
    /// Zero means no entry has been chosen yet, and a press then plays entry 1. For example,
    /// calling NPCEventAddCtr twice from 0 makes the next press play entry 2.
    /// </summary>
    [SerializeField] private int dialogue_ctr = 0; 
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

    void Start(){}

    void Update()
    {
        // The prompt's visibility gates the interaction. Hiding it on press blocks repeats until
        // OnTriggerStay2D shows it again, which it does only after the dialogue box has closed.
        if((GameManager.RwGetButtonDown(inputName) && !GameManager.instance.isPaused && buttonPrompt.activeSelf))
        {
            if (dialogue_ctr == 0)
                dialogue_ctr = 1;
            
            number = dialogue_ctr; 
            buttonPrompt.SetActive(false);
            DialogueSystem.instance.level = level;
            DialogueSystem.instance.scene = scene;
            DialogueSystem.instance.number = number;
            DialogueSystem.instance.StartDialogue();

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
                // This cancels a pending DisableButtonPrompt, so a brief exit and re-entry within
                // 0.1 seconds leaves the prompt visible.
                StopAllCoroutines();
                enumerator = null;
            }

            if(!DialogueSystem.instance.dialogueBox.activeSelf && !buttonPrompt.activeSelf)
                buttonPrompt.SetActive(true);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if(collision.gameObject == GameManager.instance.player.gameObject)
        {
            // The handle is kept so that OnTriggerStay2D can tell whether a delayed hide is
            // pending.
            enumerator = DisableButtonPrompt();
            StartCoroutine(enumerator);
        }
    }

    IEnumerator DisableButtonPrompt()
    {
        yield return new WaitForSeconds(0.1f);

        if(buttonPrompt.activeSelf)
            buttonPrompt.SetActive(false);

        enumerator = null;
    }

    public void NPCEventAddCtr(){ dialogue_ctr++; }

    public void NPCEventSetCtr(int val){ dialogue_ctr = val;}
}
