using UnityEngine;

public class PlayingList : MonoBehaviour
{
    private AudioSource[] sources;
    
    // Start is called before the first frame update
    void Start()
    {
        // Snapshot of the AudioSources active at startup; sources created or enabled later are not
        // in the array.
        sources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
    }

    // Update is called once per frame
    void Update()
    {
    }
}
