using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class SaveSlotTests : EngineTest
{
    [Fact]
    public void A_slot_chosen_in_the_menu_is_written_and_read_back_by_a_new_ProgressDataSystem()
    {
        PlayerPrefs.SetString("Language", "English");
        var levels = ScriptableObject.CreateInstance<LevelNameListSO>();
        levels.levelNames = new List<string> { "Intro Pandora", "Pandora 2", "Remnant 1", "Remnant 2" };
        levels.levelGrouping = new List<int> { 1, 3 };

        // The boot objects, as GameManager.Awake looks them up.
        var gameManagerGo = new GameObject("GameManager");
        gameManagerGo.SetActive(false);
        var gameManager = gameManagerGo.AddComponent<GameManager>();
        Make<ProgressDataSystem>("ProgressDataSystem", default, gameManagerGo.transform);
        var cursor = new GameObject("Cursor");
        Make<Image>("Cursor Image", default, cursor.transform);
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var musicLayer = new GameObject("Remnant music");
        musicLayer.SetActive(false);
        var bgmGo = new GameObject("Main Menu BGM");
        bgmGo.SetActive(false);
        var bgm = bgmGo.AddComponent<MainMenuBGMHandler>().Set("levelFmodAudio", new[] { musicLayer });
        gameManager.Set("overworldCanvas", Make<OverworldLevelSelectScript>("Overworld Canvas").gameObject)
            .Set("controlMenuHandler", Make<ControlMenuHandler>("Control Menu"))
            .Set("gameCursor", cursor).Set("levelNameListSO", levels).Set("mainMenuBGMHandler", bgm)
            .Set("LanguageChangeEvents", new UnityEvent());
        gameManagerGo.SetActive(true);
        bgmGo.SetActive(true);

        var saved = new SaveData { progressLevel = "Remnant 1", progressCheckpointCount = 7 };
        saved.areaRecords.Add(new AreaRecord { name = "Intro Pandora", location = "Pandora", bestTime = 80f, leastDeath = 2, overallTime = 300f, overallDeath = 9 });
        saved.flags.Add(new Flag { name = "MetVi", value = true });
        var slotGo = new GameObject("Slot 2");
        slotGo.SetActive(false);
        var button = slotGo.AddComponent<Button>();
        slotGo.AddComponent<ProgressSlot>().Set("id", 2).Set("saveData", saved).Set("deleteButton", new GameObject("Delete"))
            .Set("levelNameListSO", levels).Set("levelThumbnails", new GameObject[0]);
        slotGo.SetActive(true);
        EngineHost.RunFrames(1);

        button.Press();

        Assert.Equal(2, PlayerPrefs.GetInt("LastSaveSlot"));
        Assert.Equal(2, gameManager.progressDataSystem.currentSaveSlotID);
        Assert.True(musicLayer.activeSelf);
        SaveData loaded = Make<ProgressDataSystem>("Fresh").LoadData(2);
        Assert.Equal("Remnant 1", loaded.progressLevel);
        Assert.Equal(7, loaded.progressCheckpointCount);
        Assert.Equal(9, loaded.areaRecords[0].overallDeath);
        Assert.Equal(80f, loaded.areaRecords[0].bestTime);
        Assert.True(loaded.flags[0].value);
        Assert.Empty(EngineHost.Exceptions);
    }
}
