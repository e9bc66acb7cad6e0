/*
 * Starts a cutscene once, when a qualifying collider stays in its trigger. It marks the dialogue
 * system as in a cutscene, hides the game cursor and optionally starts the letterbox animation. It
 * then either hands its level, scene, number, object lists and animators to DialogueSystem and
 * starts the dialogue, or enables a separate scene script. Both paths first wait delayDialogue
 * seconds of scaled time. isActivated is the one-shot guard, and it is public so
 * CutsceneController can set it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cutscene : MonoBehaviour
{
    /// <summary>
    /// Chooses the path in OnTriggerStay2D: true enables sceneScript, false runs the dialogue
    /// setup.
    /// </summary>
    [SerializeField]
    bool isSceneScript;

    [Header("Universal Delay Timer")]
    [SerializeField]
    float delayDialogue;

    #region Dialogue Cutscene
    [Header("Dialogue Cutscene")]
    public bool isActivated;
    [SerializeField]
    public string level;
    [SerializeField]
    public int scene;
    [SerializeField]
    public int number;

    [SerializeField]
    private Animator[] animatorList;

    //GameObject Enable/Disable
    [Header("Dialogue Cutscene GameObject Enable/Disable")]
    [SerializeField]
    private List<GameObject> cutsceneGameObjects;
    
    /// <summary>
    /// These lists are appended to DialogueSystem's matching lists rather than assigned, so entries
    /// already there are kept.
    /// </summary>
    [SerializeField]
    private List<GameObject> enableOnDialogueStart;
    [SerializeField]
    private List<GameObject> enableOnDialogueEnd;

    [SerializeField]
    private List<GameObject> disableOnDialogueStart;
    [SerializeField]
    private List<GameObject> disableOnDialogueEnd;

    //MonoBehaviour Enable/Disable
    [Header("Dialogue Cutscene Script Enable/Disable")]
    [SerializeField]
    private List<MonoBehaviour> enableScriptOnDialogueStart;
    [SerializeField]
    private List<MonoBehaviour> enableScriptOnDialogueEnd;

    [SerializeField]
    private List<MonoBehaviour> disableScriptOnDialogueStart;
    [SerializeField]
    private List<MonoBehaviour> disableScriptOnDialogueEnd;

    [Header("Camera IgnoreTimeScale")]
    [SerializeField]
    bool isCameraIgnoreTimeScaleOnDialogueStart = false;
    #endregion

    #region SceneScript Cutscene
    [Header("SceneScript Cutscene")]
    [SerializeField]
    MonoBehaviour sceneScript;
    #endregion

    [Header("Letterbox Properties")]
    [SerializeField]
    bool isLetterboxUsed;
    [SerializeField]
    float letterboxAmount;
    [SerializeField]
    float letterboxAnimDuration;
    [SerializeField]
    Color leterboxColor;

    /// <summary>
    /// When true, only colliders tagged CutsceneInteractable can start the cutscene.
    /// </summary>
    [SerializeField]
    bool isCutsceneTriggerTriggered = false;
    [SerializeField]
    bool isCameraIgnoreTimeScaleOnDialogueEnd = true;

    [Header("Trigger type")]
    [SerializeField]
    bool isPlayerTriggered = true;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    //For Triggers
    void OnTriggerStay2D(Collider2D collision)
    {
        // The two tag checks combine. With both flags true, no collider passes, since one tag
        // cannot be both Player and CutsceneInteractable; with both false, any collider starts the
        // cutscene.
        if (isPlayerTriggered && collision.tag != "Player")
        {
            return;
        }

        if (isCutsceneTriggerTriggered && collision.tag != "CutsceneInteractable")
        {
            return;
        }

        // Set before the coroutines start, so later stay callbacks do nothing; setting it false
        // from outside re-arms the trigger.
        if (!isActivated)
        {
            isActivated = true;
            DialogueSystem.instance.isInCutscene = true;
            GameManager.instance.gameCursorSR.enabled = false;

            if (isLetterboxUsed)
            {
                // The letterbox properties are pushed before the coroutine starts. The coroutine
                // runs on this component, so deactivating this object stops it.
                DialogueSystem.instance.isLetterboxUsed = true;
                DialogueSystem.instance.SetLetterboxProperties(letterboxAmount, letterboxAnimDuration, leterboxColor);
                StartCoroutine(DialogueSystem.instance.LetterboxAnim());
            }

            if (!isSceneScript)
            {
                StartCoroutine(StartDialogue());
            }
            else
            {
                StartCoroutine(StartCutscene());
            }
        }
    }

    private IEnumerator StartDialogue()
    {
        // The camera's time-scale mode changes immediately, before the delay, while the dialogue
        // itself starts only after it.
        GameManager.instance.proCamera2D.IgnoreTimeScale = isCameraIgnoreTimeScaleOnDialogueStart;

        if (enableOnDialogueStart.Count > 0)
        {
            DialogueSystem.instance.enableOnDialogueStart.AddRange(enableOnDialogueStart);
        }

        if(enableOnDialogueEnd.Count > 0)
        {
            DialogueSystem.instance.enableOnDialogueEnd.AddRange(enableOnDialogueEnd);
        }

        if(disableOnDialogueStart.Count > 0)
        {
            DialogueSystem.instance.disableOnDialogueStart.AddRange(disableOnDialogueStart);
        }

        if(disableOnDialogueEnd.Count > 0)
        {
            DialogueSystem.instance.disableOnDialogueEnd.AddRange(disableOnDialogueEnd);
        }

        if (enableScriptOnDialogueStart.Count > 0)
        {
            DialogueSystem.instance.enableScriptOnDialogueStart.AddRange(enableScriptOnDialogueStart);
        }

        if (enableScriptOnDialogueEnd.Count > 0)
        {
            DialogueSystem.instance.enableScriptOnDialogueEnd.AddRange(enableScriptOnDialogueEnd);
        }

        if (disableScriptOnDialogueStart.Count > 0)
        {
            DialogueSystem.instance.disableScriptOnDialogueStart.AddRange(disableScriptOnDialogueStart);
        }

        if (disableScriptOnDialogueEnd.Count > 0)
        {
            DialogueSystem.instance.disableScriptOnDialogueEnd.AddRange(disableScriptOnDialogueEnd);
        }

        // Assigned by reference, unlike the appended lists, so it replaces whatever list the
        // dialogue system held.
        DialogueSystem.instance.cutsceneGameObjects = cutsceneGameObjects;
        DialogueSystem.instance.isCameraIgnoreTimeScaleOnDialogueEnd = isCameraIgnoreTimeScaleOnDialogueEnd;
        DialogueSystem.instance.level = level;
        DialogueSystem.instance.scene = scene;
        DialogueSystem.instance.number = number;
        // Only replaced when non-null, so a null array leaves the previously assigned animators in
        // place.
        if (animatorList != null)
        {
            DialogueSystem.instance.animatorList = animatorList;
        }
        
        // WaitForSeconds uses scaled time, so with timeScale at 0 the dialogue does not start;
        // every field above is already set before this wait.
        yield return new WaitForSeconds(delayDialogue);

        DialogueSystem.instance.StartDialogue();
    }

    private void EndDialogue()
    {
        if (enableOnDialogueStart.Count > 0)
        {
            DialogueSystem.instance.enableOnDialogueStart.AddRange(enableOnDialogueStart);
        }

        if (enableOnDialogueEnd.Count > 0)
        {
            DialogueSystem.instance.enableOnDialogueEnd.AddRange(enableOnDialogueEnd);
        }

        if (disableOnDialogueStart.Count > 0)
        {
            DialogueSystem.instance.disableOnDialogueStart.AddRange(disableOnDialogueStart);
        }

        if (disableOnDialogueEnd.Count > 0)
        {
            DialogueSystem.instance.disableOnDialogueEnd.AddRange(disableOnDialogueEnd);
        }

        DialogueSystem.instance.EndDialogue();
    }

    /// <summary>
    /// On the scene-script path, enabling sceneScript after the same delay is the only action; no
    /// dialogue lists are handed over.
    /// </summary>
    private IEnumerator StartCutscene()
    {
        yield return new WaitForSeconds(delayDialogue);
        sceneScript.enabled = true;
    }
}
