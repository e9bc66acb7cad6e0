using System.Collections.Generic;
using Ageless;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the save data of the chosen slot, writes it to the slot's file and answers the totals the
/// menus show.
/// </summary>
public class ProgressDataSystem : MonoBehaviour
{
    public SaveData saveData = new SaveData();

    // -1 until a slot is chosen; nothing is written before then.
    public int currentSaveSlotID = -1;

    // The counts that make 100 percent.
    [SerializeField] private int storyCheckpointTotal;
    [SerializeField] private int relicTotal;

    private string SlotPath(int slot)
    {
        return "s" + System.IO.Path.DirectorySeparatorChar + slot + ".age";
    }

    /// <summary>
    /// Reads a slot without choosing it; an empty slot gives null.
    /// </summary>
    public SaveData LoadData(int slot)
    {
        return DataProcessing.DeserializeBinary<SaveData>(SlotPath(slot));
    }

    /// <summary>
    /// Chooses the slot and its data, and writes it so a new game shows as used.
    /// </summary>
    public void LoadDataSlot(int slot, SaveData data)
    {
        currentSaveSlotID = slot;
        saveData = data;
        SaveData();
    }

    public void SaveData()
    {
        if (currentSaveSlotID < 0) return;
        DataProcessing.SerializeBinary(SlotPath(currentSaveSlotID), saveData);
    }

    /// <summary>
    /// Saves the spawn position in the active scene with the run's stopwatch and deaths; a level
    /// name, when given, becomes the progress level.
    /// </summary>
    public void QuickSaveData(Vector2 spawnLocation, string progressLevel)
    {
        saveData.sceneNumber = SceneManager.GetActiveScene().buildIndex;
        saveData.spawnLocationX = spawnLocation.x;
        saveData.spawnLocationY = spawnLocation.y;
        saveData.lastSavedTimer = GameManager.instance.areaRecordManager.stopWatch;
        saveData.lastSavedDeath = GameManager.instance.areaRecordManager.deathCounter;
        if (!string.IsNullOrEmpty(progressLevel)) saveData.progressLevel = progressLevel;
        SaveData();
    }

    public void SetFlag(string name, bool value)
    {
        Flag flag = saveData.flags.Find(f => f.name == name);
        if (flag == null)
        {
            flag = new Flag { name = name };
            saveData.flags.Add(flag);
        }
        flag.value = value;
    }

    /// <summary>
    /// A flag never set reads as false.
    /// </summary>
    public bool CheckFlag(string name, bool value)
    {
        Flag flag = saveData.flags.Find(f => f.name == name);
        return (flag != null && flag.value) == value;
    }

    /// <summary>
    /// True only the first time this NPC of this level is recorded.
    /// </summary>
    public bool SetNPCData(string level, int id)
    {
        NPCData npc = saveData.npcData.Find(n => n.npcLevel == level);
        if (npc == null)
        {
            npc = new NPCData { npcLevel = level };
            saveData.npcData.Add(npc);
        }
        if (npc.npcIds.Contains(id)) return false;
        npc.npcIds.Add(id);
        return true;
    }

    public AreaRecord GetAreaRecord(string level)
    {
        return saveData.areaRecords.Find(a => a.name == level);
    }

    /// <summary>
    /// A new record with no best yet; SetAreaRecord stores it.
    /// </summary>
    public AreaRecord CreateAreaRecord(string level, string location)
    {
        return new AreaRecord { name = level, location = location };
    }

    public void SetAreaRecord(AreaRecord areaRecord)
    {
        int i = saveData.areaRecords.FindIndex(a => a.name == areaRecord.name);
        if (i >= 0) saveData.areaRecords[i] = areaRecord;
        else saveData.areaRecords.Add(areaRecord);
    }

    /// <summary>
    /// 0 for a level with no best time.
    /// </summary>
    public float GetBestTimeArea(string area)
    {
        AreaRecord record = GetAreaRecord(area);
        return record == null ? 0 : Mathf.Max(record.bestTime, 0);
    }

    public float GetBestTimeArea(string[] areas)
    {
        float n = 0;
        foreach (string area in areas) n += GetBestTimeArea(area);
        return n;
    }

    /// <summary>
    /// "-" for a level never played.
    /// </summary>
    public string GetTotalDeathsAreaToString(string area)
    {
        return GetTotalDeathsAreaToString(new[] { area });
    }

    public string GetTotalDeathsAreaToString(string[] areas)
    {
        List<AreaRecord> records = saveData.areaRecords.FindAll(a => System.Array.IndexOf(areas, a.name) >= 0);
        if (records.Count == 0) return "-";
        int n = 0;
        foreach (AreaRecord record in records) n += record.overallDeath;
        return n.ToString();
    }

    public int GetAreaRelics(string area)
    {
        return saveData.relics.FindAll(r => r == area).Count;
    }

    public int GetAreaRelics(string[] areas)
    {
        int n = 0;
        foreach (string area in areas) n += GetAreaRelics(area);
        return n;
    }

    public int GetTotalRelics()
    {
        return saveData.relics.Count;
    }

    public float GetStoryPercentage(int checkpointCount)
    {
        return storyCheckpointTotal > 0 ? checkpointCount * 100f / storyCheckpointTotal : 0;
    }

    public float GetRelicPercentage(int relicCount)
    {
        return relicTotal > 0 ? relicCount * 100f / relicTotal : 0;
    }

    public float GetTotalTimeLocation(string location)
    {
        float n = 0;
        foreach (AreaRecord record in saveData.areaRecords)
        {
            if (record.location == location) n += record.overallTime;
        }
        return n;
    }

    public float GetTotalTimeGame(SaveData data)
    {
        float n = 0;
        foreach (AreaRecord record in data.areaRecords) n += record.overallTime;
        return n;
    }

    public int GetTotalDeathsGame(SaveData data)
    {
        int n = 0;
        foreach (AreaRecord record in data.areaRecords) n += record.overallDeath;
        return n;
    }
}
