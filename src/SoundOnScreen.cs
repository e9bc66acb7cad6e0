/*
 * Keeps audio sources silent and disabled while the object is off-camera: Awake falls back to the
 * object's own AudioSource when the list is empty, Start stops them all, becoming visible
 * re-enables them, and becoming invisible stops, unmutes and disables each.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundOnScreen : MonoBehaviour
{
    [SerializeField]
    private bool debugCheck;

    public List<AudioSource> audioSources;

    private void Awake()
    {
        if (audioSources.Count < 1)
        {
            if (GetComponent<AudioSource>() != null)
            {
                audioSources.Add(GetComponent<AudioSource>());
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        foreach(var src in audioSources)
        {
            src.Stop();
        }        
    }

    void OnBecameVisible()
    {
        foreach (var src in audioSources)
        {
            // Only enables the source; nothing here calls Play.
            src.enabled = true;

            if (debugCheck)
            {
                print("Sound True");
            }
        }
    }

    void OnBecameInvisible()
    {
        foreach (var src in audioSources)
        {
            src.Stop();
            src.mute = false;
            src.enabled = false;
            if (debugCheck)
            {
                print("Sound False");
            }
        }
    }
}
