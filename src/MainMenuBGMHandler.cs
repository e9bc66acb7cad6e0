/*
 * Chooses which main-menu music objects are active from how far the save has progressed. Each
 * enable loads the slot stored under LastSaveSlot; with withSaveSlot, the progress system's
 * current save data is used instead. The saved level's index switches on each music object whose
 * group boundary it has passed, and then the game-complete achievement check runs when
 * achievements are in use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuBGMHandler : MonoBehaviour
{
    [SerializeField] private GameObject[] levelFmodAudio;
    [SerializeField] private int levelFmodAudio_length;

    [SerializeField] private SaveData saveData;
    
    private void Awake()
    {
        levelFmodAudio_length = levelFmodAudio.Length;
    }

    private void OnEnable()
    {
        UpdateBGM(false);
    }

    public void UpdateBGM(bool withSaveSlot)
    {
        // On the very first launch nothing is changed.
        if (GameManager.instance.isFirstTimeOpenGame) return;

        if (withSaveSlot == true)
        {
            saveData = GameManager.instance.progressDataSystem.saveData;
        }
        else
        {
            saveData = GameManager.instance.progressDataSystem.LoadData(PlayerPrefs.GetInt("LastSaveSlot"));
        }
        
        int levelIndex = GameManager.instance.levelNameListSO.GetLevelIndex(saveData == null ? string.Empty : saveData.progressLevel);
        
        // Covers one object fewer than there are groupings. For example, with groupings {5, 12,
        // 20} and level index 8, object 0 turns on (8 > 5) and object 1 turns off.
        for (int i = 0; i < GameManager.instance.levelNameListSO.levelGrouping.Count - 1; i++)
        {
            levelFmodAudio[i].SetActive(levelIndex > GameManager.instance.levelNameListSO.levelGrouping[i]);
        }

        if (GameManager.instance.achievementManager != null && GameManager.instance.isUsingAchievements == true)
        {
            GameManager.instance.achievementManager.GameCompleteAchievement();
        }
    }
    
    public void UpdateFromSaveSlot()
    {
    }
    
    private IEnumerator DelayUpdateBGM()
    {
        yield return null;
        UpdateBGM(true);
    }
}
