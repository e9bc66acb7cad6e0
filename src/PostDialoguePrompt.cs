/*
 * Handles a player who stands in this trigger and presses an input after a dialogue. The first
 * time the player is inside, it appends its GameObject and script lists to DialogueSystem's lists,
 * which toggle them when a dialogue starts or ends. isPlayerInside is written by the stay and exit
 * callbacks and read in Update. When the named input is pressed while inside, and no dialogue
 * scene is running, the component disables itself and enables scriptsToEnable. After that both
 * trigger callbacks ignore the player, so the prompt fires once.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class PostDialoguePrompt : MonoBehaviour
{
  [SerializeField] private bool isPlayerInside;
  [SerializeField] private string inputName;

  [SerializeField] private MonoBehaviour[] scriptsToEnable;

  [Header("Dialogue GameObj Event")]
  [SerializeField] private List<GameObject> enableOnDialogueStart;
  [SerializeField] private List<GameObject> enableOnDialogueEnd;
  [SerializeField] private List<GameObject> disableOnDialogueStart;
  [SerializeField] private List<GameObject> disableOnDialogueEnd;
  [Header("Dialogue Script Event")]
  [SerializeField] private List<MonoBehaviour> enableScriptOnDialogueStart;
  [SerializeField] private List<MonoBehaviour> enableScriptOnDialogueEnd;
  [SerializeField] private List<MonoBehaviour> disableScriptOnDialogueStart;
  [SerializeField] private List<MonoBehaviour> disableScriptOnDialogueEnd;

  /// <summary>
  /// Set after the first registration, so the lists are appended only once; without it, every
  /// physics step spent inside the trigger would append duplicate entries.
  /// </summary>
  private bool trigger;

  // Start is called before the first frame update
  private void Start()
  {

  }

  // Update is called once per frame
  private void Update()
  {
    if (inputName != null)
    {
      if (GameManager.RwGetButtonDown(inputName)
                       && !GameManager.instance.isPaused)
      {
        if (isPlayerInside && !DialogueSystem.instance.isInDialogueScene)
        {
          // Disabling first stops later Update calls and makes the trigger callbacks ignore the
          // player, so scriptsToEnable is switched on a single time.
          enabled = false;

          foreach (var script in scriptsToEnable)
          {
            script.enabled = true;
          }
        }
      }
    }
  }

  private void OnTriggerStay2D(Collider2D collision)
  {
    // Matches the GameManager's player object itself rather than a tag.
    if (collision.gameObject == GameManager.instance.player.gameObject
                 && enabled)
    {
      isPlayerInside = true;

      if (!trigger)
      {
        // AddRange appends to DialogueSystem's shared lists instead of replacing them, so entries
        // added by other prompts stay; nothing in this class removes these entries.
        DialogueSystem.instance.enableOnDialogueStart.AddRange(enableOnDialogueStart);
        DialogueSystem.instance.disableOnDialogueStart.AddRange(disableOnDialogueStart);
        DialogueSystem.instance.enableOnDialogueEnd.AddRange(enableOnDialogueEnd);
        DialogueSystem.instance.disableOnDialogueEnd.AddRange(disableOnDialogueEnd);
        DialogueSystem.instance.enableScriptOnDialogueStart.AddRange(enableScriptOnDialogueStart);
        DialogueSystem.instance.disableScriptOnDialogueStart.AddRange(disableScriptOnDialogueStart);
        DialogueSystem.instance.enableScriptOnDialogueEnd.AddRange(enableScriptOnDialogueEnd);
        DialogueSystem.instance.disableScriptOnDialogueEnd.AddRange(disableScriptOnDialogueEnd);

        trigger = true;
      }
    }
  }

  private void OnTriggerExit2D(Collider2D collision)
  {
    if (collision.gameObject == GameManager.instance.player.gameObject
                && enabled)
    {
      isPlayerInside = false;
    }
  }
}
