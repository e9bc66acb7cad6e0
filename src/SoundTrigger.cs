/*
 * Starts and stops two sets of audio sources when an object tagged Player enters or leaves the
 * trigger, with four flags choosing which set reacts on entry and which on exit. Entry and exit
 * share the same arrays, so one set can, for example, play on entry and stop on exit.
 */
using UnityEngine;

public class SoundTrigger : MonoBehaviour
{
    [SerializeField]
    private bool activateOnEnter;

    [SerializeField]
    private bool activateOnExit;

    [SerializeField]
    private bool deactivateOnEnter;

    [SerializeField]
    private bool deactivateOnExit;

    [SerializeField]
    private AudioSource[] activateAudioSource;

    [SerializeField]
    private AudioSource[] deactivateAudioSource;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            if (activateOnEnter)
            {
                foreach (var audio in activateAudioSource)
                {
                    audio.Play();
                }
            }

            // The two checks are independent; with activate and deactivate flags both on, a source
            // listed in both arrays is played and then immediately stopped.
            if (deactivateOnEnter)
            {
                foreach (var audio in deactivateAudioSource)
                {
                    audio.Stop();
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            if (activateOnExit)
            {
                foreach (var audio in activateAudioSource)
                {
                    audio.Play();
                }
            }

            if (deactivateOnExit)
            {
                foreach (var audio in deactivateAudioSource)
                {
                    audio.Stop();
                }
            }
        }
    }
}
