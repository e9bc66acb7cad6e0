/*
 * Keeps one scene-wide manager instance and can rebuild a list of every Checkpoint component in
 * the active scene. Awake claims the static instance slot or destroys any later duplicate. The
 * static lookup clears that instance's list, then walks each root object's hierarchy depth-first,
 * parent before children, adding each Checkpoint it meets once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CheckpointManager : MonoBehaviour
{
    public static CheckpointManager instance;
    public List<Checkpoint> checkpoints;
    public List<Checkpoint> allCheckpointList = new List<Checkpoint>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroying the whole game object removes the duplicate's other components too, and
            // the return stops any further Awake work for it.
            Destroy(gameObject);
            return;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Reads and writes instance.allCheckpointList, so it needs a manager whose Awake has already
    /// run; otherwise instance is null.
    /// </summary>
    static void CheatLookupAllCheckpoints()
    {
        Debug.Log("Clearing cheatSkupCheckpoints list");
        instance.allCheckpointList.Clear();

        GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (GameObject root in roots)
        {
            PreOrderTraversal(root);
        }

        Debug.Log("Found " + instance.allCheckpointList.Count + " checkpoints");
    }

    static void PreOrderTraversal(GameObject parentGameObject)
    {
        Checkpoint checkpoint = parentGameObject.GetComponent<Checkpoint>();
        // The Contains check is a linear scan that keeps a Checkpoint from being listed twice if
        // the traversal reaches it again.
        if(checkpoint != null && !instance.allCheckpointList.Contains(checkpoint))
        {
            Debug.Log("CheckpointManager Adding: " + parentGameObject.name);
            instance.allCheckpointList.Add(checkpoint);
        }
        foreach (Transform child in parentGameObject.transform)
        {
            GameObject childGameObject = child.gameObject;
            PreOrderTraversal(childGameObject);
        }
    }
}
