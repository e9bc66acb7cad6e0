/*
 * Boots the game with levels and checks three achievements. Pressing the button of an unfinished
 * save slot sets no achievement, while pressing a finished slot's button stores the complete-game
 * one. An achievement trigger entered at the player's position stores its id. Too few met NPCs
 * leave the combined social achievement unstored. The run must log no exceptions.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AchievementTests : EngineTest
{
    [Fact]
    public void A_completed_save_and_an_achievement_trigger_set_and_store_Steam_achievements()
    {
        GameManager gameManager = SaveSlotTests.BootWithLevels(out _);
        gameManager.isUsingAchievements = true;
        gameManager.progressDataSystem.LoadDataSlot(1, new SaveData { progressLevel = "Remnant 2", progressCheckpointCount = 10 });
        gameManager.progressDataSystem.LoadDataSlot(2, new SaveData { progressLevel = "Remnant 1", progressCheckpointCount = 9 });
        ProgressSlot unfinished = SaveSlotTests.Slot(2, gameManager), finished = SaveSlotTests.Slot(1, gameManager);
        EngineHost.RunFrames(1);

        unfinished.GetComponent<Button>().Press();
        Assert.Empty(SteamUserStats.Achievements);
        finished.GetComponent<Button>().Press();
        Assert.Contains("ACH_COMPLETE_GAME", SteamUserStats.Stored);

        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        var trigger = new GameObject("Underwater Cave");
        // Stays inactive until its box, trigger settings and position are in place, so it wakes
        // already overlapping the player.
        trigger.SetActive(false);
        Box(trigger, new Vector2(4, 4), true);
        trigger.AddComponent<AchievementTrigger>().Set("achievementId", "ACH_CAVE").Set("activateOnTriggerEnter", true);
        trigger.transform.position = gameManager.player.transform.position;
        trigger.SetActive(true);
        EngineHost.RunFrames(2);
        Assert.Contains("ACH_CAVE", SteamUserStats.Stored);

        // Nine Vestige NPCs met and none in Remnant are not the fifteen the combined one needs.
        gameManager.progressDataSystem.saveData.npcData.Add(new NPCData { npcLevel = "Vestige", npcIds = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8 } });
        gameManager.achievementManager.NpcAchievement("Vestige", 9);
        Assert.DoesNotContain("ACH_SOCIAL_ALL", SteamUserStats.Stored);
        Assert.Empty(EngineHost.Exceptions);
    }
}
