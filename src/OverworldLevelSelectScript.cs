using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The overworld canvas's level list: the furthest level unlocked and the lookups by level name.
/// </summary>
public class OverworldLevelSelectScript : MonoBehaviour
{
    public int furthestLevelNum;
    public LevelNameListSO levelNameListSO;

    /// <summary>
    /// The level's place in levelNameListSO, -1 if it is not there.
    /// </summary>
    public int GetSceneIndex(string levelName)
    {
        return levelNameListSO.GetLevelIndex(levelName);
    }

    /// <summary>
    /// The build index of the scene with this name, -1 if the build has none.
    /// </summary>
    public int SceneIndexFromName(string sceneName)
    {
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            if (Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)) == sceneName)
            {
                return i;
            }
        }
        return -1;
    }
}
