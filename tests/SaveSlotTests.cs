/*
 * Boots the game with a fixed level list, story total and one menu music layer, then builds save
 * slot UI objects with the fields they read, in the same inactive-then-activate way the player
 * rigs are built. The test saves progress into slot 2, lets the slots draw their texts and
 * thumbnails, then presses each slot's Button. Each press is checked through the LastSaveSlot
 * player preference, the manager's loaded save data and whether the music layer is on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveSlotTests : EngineTest
{
    /// The boot scene with four levels in two groups, the menu music layer of the second group and
    /// ten story checkpoints; a language was chosen before, so the menu music plays.
    public static GameManager BootWithLevels(out GameObject musicLayer)
    {
        // Stored before Boot.Start so it is already set when the game boots.
        PlayerPrefs.SetString("Language", "en");
        GameManager gameManager = Boot.Start();
        gameManager.levelNameListSO.levelNames = new List<string> { "Intro Pandora", "Pandora 2", "Remnant 1", "Remnant 2" };
        gameManager.levelNameListSO.levelGrouping = new List<int> { 1, 3 };
        // With 10 story checkpoints in total, the slot with 5 reached shows 50%.
        gameManager.progressDataSystem.Set("storyCheckpointTotal", 10);
        musicLayer = new GameObject("Remnant music");
        musicLayer.SetActive(false);
        // The handler's only music layer starts inactive; a saved Remnant 1 slot turns it on and a
        // new game turns it off.
        gameManager.mainMenuBGMHandler.Set("levelFmodAudio", new[] { musicLayer });
        return gameManager;
    }

    internal static ProgressSlot Slot(int id, GameManager gameManager)
    {
        var go = new GameObject("Slot " + id);
        go.SetActive(false);
        go.AddComponent<Button>();
        var slot = go.AddComponent<ProgressSlot>();
        var thumbnails = new GameObject[3];
        // Three hidden thumbnails; the used slot at Remnant 1 shows the one at index 2 and the
        // empty slot shows index 0.
        for (int i = 0; i < 3; i++) { thumbnails[i] = new GameObject("Thumbnail " + i); thumbnails[i].SetActive(false); }
        slot.Set("id", id).Set("deleteButton", new GameObject("Delete")).Set("levelNameListSO", gameManager.levelNameListSO)
            .Set("levelThumbnails", thumbnails);
        // Each text field gets its own TextMeshProUGUI so it can be read back through Text.
        foreach (string text in new[] { "newGameText", "storyPercentText", "relicPercentText", "totalTimeText", "totalDeathText" })
            slot.Set(text, new GameObject(text).AddComponent<TextMeshProUGUI>());
        go.SetActive(true);
        return slot;
    }

    static string Text(ProgressSlot slot, string field) => ((TextMeshProUGUI)slot.Get(field)).text;

    [Fact]
    public void Slots_show_their_saved_progress_a_click_records_a_new_slot_or_loads_an_existing_one_and_the_music_follows()
    {
        // Slot 2 was played in an earlier session and was the last one used.
        GameManager gameManager = BootWithLevels(out GameObject musicLayer);
        var played = new SaveData { progressLevel = "Remnant 1", progressCheckpointCount = 5 };
        played.areaRecords.Add(new AreaRecord { name = "Intro Pandora", overallTime = 3725.6f, overallDeath = 9 });
        // Slot 2 is filled with 5 checkpoints at Remnant 1 and one area record holding time and
        // deaths.
        gameManager.progressDataSystem.LoadDataSlot(2, played);
        PlayerPrefs.SetInt("LastSaveSlot", 2);
        // The handler's object is switched off and on again so it restarts with slot 2 saved and
        // marked last used; the music layer is then on.
        gameManager.mainMenuBGMHandler.gameObject.SetActive(false);
        gameManager.mainMenuBGMHandler.gameObject.SetActive(true);
        Assert.True(musicLayer.activeSelf);

        ProgressSlot empty = Slot(1, gameManager), used = Slot(2, gameManager);
        // One frame lets both slots fill their texts.
        EngineHost.RunFrames(1);
        Assert.Equal("50%", Text(used, "storyPercentText"));
        // 3725.6 seconds is 1 hour, 2 minutes and 5.6 seconds, shown as 01:02:05 with the fraction
        // dropped.
        Assert.Equal("01:02:05", Text(used, "totalTimeText"));
        Assert.Equal("9", Text(used, "totalDeathText"));
        Assert.False(((TextMeshProUGUI)used.Get("newGameText")).gameObject.activeSelf);
        Assert.True(((GameObject[])used.Get("levelThumbnails"))[2].activeSelf);
        Assert.True(((TextMeshProUGUI)empty.Get("newGameText")).gameObject.activeSelf);
        Assert.Equal("0%", Text(empty, "storyPercentText"));
        Assert.True(((GameObject[])empty.Get("levelThumbnails"))[0].activeSelf);

        // Pressing the empty slot makes it the last one used and turns the music layer off.
        empty.GetComponent<Button>().Press();
        Assert.Equal(1, PlayerPrefs.GetInt("LastSaveSlot"));
        // A separate ProgressDataSystem, so a non-null result shows slot 1 was written, not just
        // held by the manager.
        Assert.NotNull(Make<ProgressDataSystem>("Fresh").LoadData(1));
        Assert.False(musicLayer.activeSelf);

        // Pressing the used slot loads slot 2 into the manager, including the saved level and
        // death count, and turns the music back on.
        used.GetComponent<Button>().Press();
        Assert.Equal(2, PlayerPrefs.GetInt("LastSaveSlot"));
        Assert.Equal(2, gameManager.progressDataSystem.currentSaveSlotID);
        Assert.Equal("Remnant 1", gameManager.progressDataSystem.saveData.progressLevel);
        Assert.Equal(9, gameManager.progressDataSystem.saveData.areaRecords[0].overallDeath);
        Assert.True(musicLayer.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
