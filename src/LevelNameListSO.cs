using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The levels in play order, and for each group of levels the index of its last level.
/// </summary>
[CreateAssetMenu(fileName = "LevelNameListSO", menuName = ("Ageless/LevelNameListSO"))]
public class LevelNameListSO : ScriptableObject
{
    public List<string> levelNames;
    public List<int> levelGrouping;

    /// <summary>
    /// -1 for a name not in the list, an empty one included.
    /// </summary>
    public int GetLevelIndex(string levelName)
    {
        return levelNames.FindIndex(l => l == levelName);
    }
}
