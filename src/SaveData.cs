using System.Collections.Generic;

/// <summary>
/// The progress held in one save slot.
/// </summary>
[System.Serializable]
public class SaveData
{
    // Furthest level reached, by name.
    public string progressLevel = string.Empty;
    public int progressCheckpointCount;

    // Where the last quick save was made, and the run's stopwatch and deaths at that moment.
    public int sceneNumber;
    public float spawnLocationX;
    public float spawnLocationY;
    public float lastSavedTimer;
    public int lastSavedDeath;

    // The level of each relic found, one entry per relic.
    public List<string> relics = new List<string>();
    public List<Flag> flags = new List<Flag>();
    public List<NPCData> npcData = new List<NPCData>();
    public List<AreaRecord> areaRecords = new List<AreaRecord>();
}
