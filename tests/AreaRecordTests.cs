/*
 * Checks how area records build up over two runs of the level and how the overworld shows them.
 * The test boots, loads a fresh SaveData into slot 1 and attaches a record handler to the
 * overworld canvas with its text boxes. The nested Play runs one pass of the level, and after each
 * pass the saved record is read back from slot 1.
 */
using System;
using TMPro;
using UnityEngine;
using Xunit;

public class AreaRecordTests : EngineTest
{
    [Fact]
    public void A_finished_level_keeps_best_time_and_least_deaths_and_the_overworld_shows_them()
    {
        GameManager gameManager = Boot.Start();
        gameManager.progressDataSystem.LoadDataSlot(1, new SaveData());
        var overworld = gameManager.overworldCanvas.AddComponent<OverworldAreaRecordHandler>();
        // RelicPerArea is a non-public nested type, so the one-slot array is created through
        // reflection before it is assigned.
        var relics = Array.CreateInstance(typeof(OverworldAreaRecordHandler).GetNestedType("RelicPerArea", System.Reflection.BindingFlags.NonPublic), 1);
        overworld.Set("maxRelicPerArea", relics);
        foreach (string text in new[] { "death_textbox", "relic_textbox", "areaTime_textbox", "locationTime_textbox" })
            overworld.Set(text, new GameObject(text).AddComponent<TextMeshProUGUI>());

        // Picks the level on the overworld, plays it for about the given seconds, dying along the
        // way, then reaches its end and comes back to the overworld.
        void Play(int seconds, int deaths)
        {
            gameManager.overworldCanvas.SetActive(false);
            gameManager.LoadScene(1);
            EngineHost.RunFrames(70);
            for (int i = 0; i < deaths; i++)
            {
                gameManager.player.ForceDeath();
                EngineHost.RunFrames(60);
            }
            // Each death already used 60 frames, so subtracting them keeps the pass near the
            // requested length. Play(5, 2) runs 2×60 + 180 = 300 frames after the 70 load frames.
            EngineHost.RunFrames(seconds * 60 - deaths * 60);
            var end = new GameObject("End");
            end.AddComponent<LoadSceneTrigger>().Set("sceneName", Boot.StartScreen);
            Box(end, new Vector2(4, 4), true);
            // The end trigger is placed on the player's position, so it overlaps at once and loads
            // the start screen.
            end.transform.position = gameManager.player.transform.position;
            EngineHost.RunFrames(70);
        }

        Play(5, 2);
        AreaRecord record = gameManager.progressDataSystem.LoadData(1).areaRecords[0];
        Assert.Equal(Boot.Level, record.name);
        Assert.InRange(record.bestTime, 5f, 6f);
        Assert.Equal(2, record.leastDeath);

        Play(8, 0);
        record = gameManager.progressDataSystem.LoadData(1).areaRecords[0];
        // The 8-second run with no deaths keeps the earlier best time of about 5 s but lowers
        // least deaths from 2 to 0. The overall totals add both runs: 2 + 0 deaths, and about 5 +
        // 8 = 13 s plus the extra frames.
        Assert.InRange(record.bestTime, 5f, 6f);
        Assert.Equal(0, record.leastDeath);
        Assert.Equal(2, record.overallDeath);
        Assert.InRange(record.overallTime, 13f, 15f);

        Assert.True(overworld.isActiveAndEnabled);
        // The death box shows 2, which is overallDeath, since leastDeath is now 0. The location
        // time shows the summed 13 s.
        Assert.Equal("00:00:05", ((TextMeshProUGUI)overworld.Get("areaTime_textbox")).text);
        Assert.Equal("2", ((TextMeshProUGUI)overworld.Get("death_textbox")).text);
        Assert.Equal("00:00:13", ((TextMeshProUGUI)overworld.Get("locationTime_textbox")).text);
        Assert.Empty(EngineHost.Exceptions);
    }
}
