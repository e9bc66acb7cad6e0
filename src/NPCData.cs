using System.Collections.Generic;

/// <summary>
/// The NPCs talked to in one level.
/// </summary>
[System.Serializable]
public class NPCData
{
    public string npcLevel;
    public List<int> npcIds = new List<int>();
}
