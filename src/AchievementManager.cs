/*
 * Turns game progress into Steam achievements. Other scripts call its public methods when the
 * underwater, NPC, relic or story state changes, and each check reads the save data from
 * GameManager's progressDataSystem. Every unlock is a SetAchievement call followed right away by
 * StoreStats, so it is committed to Steam at once. The two index fields are rewritten before each
 * use, so no state carries over between calls.
 */
using Steamworks;
using System;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    int remnantIndex = 0, vestigeIndex = 0;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void UnderwaterAchievement()
    {
        // Unlocks underwater achievement
        SteamUserStats.SetAchievement("ACH_UNDERWATER_60");
        // Commits achievement to API
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Runs only when SetNPCData returns true. The level string must match "Remnant" or "Vestige"
    /// exactly, or nothing more is checked.
    /// </summary>
    public void NpcAchievement(String level, int id)
    {
        if (GameManager.instance.progressDataSystem.SetNPCData(level, id))
        {
            if (level == "Remnant")
            {
                remnantIndex = GameManager.instance.progressDataSystem.saveData.npcData.FindIndex(n => n.npcLevel == level);
                // A missing entry gives -1, which the guard skips. The Remnant achievement fires
                // only when the list holds exactly 6 ids, and only then is the combined total
                // checked on this path.
                if (remnantIndex >= 0 && GameManager.instance.progressDataSystem.saveData.npcData[remnantIndex].npcIds.Count == 6)
                {
                    SteamUserStats.SetAchievement("ACH_SOCIAL_REMNANT");
                    SteamUserStats.StoreStats();
                    CheckNpcAchievement();
                }
            }

            if (level == "Vestige")
            {
                vestigeIndex = GameManager.instance.progressDataSystem.saveData.npcData.FindIndex(n => n.npcLevel == level);
                // For Vestige, any existing entry leads straight to the combined check, with no
                // count of its own.
                if (vestigeIndex >= 0)
                {
                    CheckNpcAchievement();
                }
            }
        }
    }

    /// <summary>
    /// Adds the id counts of the Remnant and Vestige entries, counting a missing entry as 0. For
    /// example, 6 Remnant plus 9 Vestige gives 15, which unlocks ACH_SOCIAL_ALL.
    /// </summary>
    private void CheckNpcAchievement()
    {
        remnantIndex = GameManager.instance.progressDataSystem.saveData.npcData.FindIndex(n => n.npcLevel == "Remnant");
        vestigeIndex = GameManager.instance.progressDataSystem.saveData.npcData.FindIndex(n => n.npcLevel == "Vestige");
        if ((remnantIndex >= 0 ? GameManager.instance.progressDataSystem.saveData.npcData[remnantIndex].npcIds.Count : 0) +
            (vestigeIndex >= 0 ? GameManager.instance.progressDataSystem.saveData.npcData[vestigeIndex].npcIds.Count : 0) >= 15)
        {
            SteamUserStats.SetAchievement("ACH_SOCIAL_ALL");
            SteamUserStats.StoreStats();
        }
    }

    /// <summary>
    /// The 30 and 60 achievements fire only when the total is exactly 30 or 60. At 45 nothing
    /// happens, and at 61 only the 100 percent check runs.
    /// </summary>
    public void RelicAchievement()
    {
        int relicCount = GameManager.instance.progressDataSystem.GetTotalRelics();
        if (relicCount >= 30 && relicCount < 60)
        {
            if (relicCount == 30)
            {
                SteamUserStats.SetAchievement("ACH_RELIC_30");
                SteamUserStats.StoreStats();
            }
        }
        else if (relicCount >= 60)
        {
            if (relicCount == 60)
            {
                SteamUserStats.SetAchievement("ACH_RELIC_60");
                SteamUserStats.StoreStats();
            }
            // Checked on every call with 60 or more relics, so it unlocks whenever
            // GetRelicPercentage reports 100.
            if (GameManager.instance.progressDataSystem.GetRelicPercentage(relicCount) == 100)
            {
                SteamUserStats.SetAchievement("ACH_RELIC_ALL");
                SteamUserStats.StoreStats();
            }
        }
    }

    public void GameCompleteAchievement()
    {
        // The stored checkpoint count is turned into a story percentage, and only a full 100
        // unlocks completion.
        if (GameManager.instance.progressDataSystem.GetStoryPercentage(GameManager.instance.progressDataSystem.saveData.progressCheckpointCount) == 100)
        {
            SteamUserStats.SetAchievement("ACH_COMPLETE_GAME");
            SteamUserStats.StoreStats();
        }
    }

    /// <summary>
    /// Takes any achievement id as given. AchievementTrigger uses this entry point with its
    /// serialized id.
    /// </summary>
    public void ActivateAchievement(string achievementId)
    {
        SteamUserStats.SetAchievement(achievementId);
        SteamUserStats.StoreStats();
    }
}
