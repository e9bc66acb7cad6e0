/*
 * Sets the overworld level markers and their toggles each time this object is enabled. Awake takes
 * the save data from the GameManager and the level-select script from the same object. OnEnable
 * turns the saved level name into an index and sorts every marker into completed, unlocked or
 * locked around it.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverworldMarkerHandler : MonoBehaviour
{
    [SerializeField]
    private ProgressDataSystem progressDataSystem;
    [SerializeField]
    private OverworldLevelSelectScript overworldLevelSelectScript;
    [SerializeField]
    private Animator[] markerAnimators;
    [SerializeField]
    public Toggle[] levelToggles;

    /// <summary>
    /// Runs before OnEnable, so OnEnable always reads these two references rather than any
    /// Inspector values.
    /// </summary>
    private void Awake()
    {
        progressDataSystem = GameManager.instance.progressDataSystem;
        overworldLevelSelectScript = GetComponent<OverworldLevelSelectScript>();
    }

    private void OnEnable()
    {
        // With no saved level name, furthestLevelNum keeps its current value. A name missing from
        // the list gives FindIndex -1, so every marker below falls into the Locked branch.
        if (!string.IsNullOrEmpty(progressDataSystem.saveData.progressLevel))
        {
            overworldLevelSelectScript.furthestLevelNum =
                overworldLevelSelectScript.levelNameListSO.levelNames.FindIndex(i =>
                    i == progressDataSystem.saveData.progressLevel);
        }
        
        // levelToggles must be at least as long as markerAnimators, or indexing it throws. With
        // furthestLevelNum 2, markers 0 and 1 are Completed, 2 is Unlocked and selected, and the
        // rest are Locked.
        for (int i = 0; i < markerAnimators.Length; i++)
        {
            if (i < overworldLevelSelectScript.furthestLevelNum)
            {
                if (markerAnimators[i] != null) markerAnimators[i].Play("Completed");
                if (levelToggles[i] != null)
                {
                    levelToggles[i].interactable = true;
                    levelToggles[i].isOn = false;
                }
            }
            else if (i == overworldLevelSelectScript.furthestLevelNum)
            {
                if (markerAnimators[i] != null) markerAnimators[i].Play("Unlocked");
                if (levelToggles[i] != null)
                {
                    // Select puts the EventSystem focus on the unlocked level, and isOn marks it
                    // as the chosen one.
                    levelToggles[i].Select();
                    levelToggles[i].isOn = true;
                    levelToggles[i].interactable = true;
                }
            }
            else
            {
                if (markerAnimators[i] != null) markerAnimators[i].Play("Locked");
                if (levelToggles[i] != null)
                {
                    levelToggles[i].interactable = false;
                    levelToggles[i].isOn = false;
                }
            }
        }
    }
}
