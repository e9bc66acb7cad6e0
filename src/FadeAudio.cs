/*
 * When the player enters this trigger, fades the AudioSource on the object tagged "Music" toward
 * newVolume, or toward zero when isFadeIn is false, after a real-time delay. The source is looked
 * up one frame after Awake, so a trigger before then finds it null and only prints a message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FadeAudio : MonoBehaviour
{
    [SerializeField] bool isFadeIn;
    [SerializeField] AudioSource source;
    [SerializeField] float delayUntilFade;
    [SerializeField] float newVolume = 1f;
    [SerializeField] float fadeDuration = 1f;
    

    private void Awake()
    {
        StartCoroutine(FrameAfterStart());
    }

    IEnumerator FrameAfterStart()
    {
        yield return null;
        source = GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>();
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            if (source != null)
            {
                StartCoroutine(VolFromTo(source, isFadeIn ? newVolume : 0, fadeDuration));
            }
            else
            {
                print("AudioSource is empty");
            }
            
        }
    }

    private IEnumerator VolFromTo(AudioSource src, float targetVol, float timeToMove)
    {
        // The delay uses unscaled time, but the fade itself advances with scaled Time.deltaTime.
        yield return new WaitForSecondsRealtime(delayUntilFade);

        // Avoids dividing by zero; at 0.01 seconds the fade completes in about one frame.
        if (timeToMove <= 0)
            timeToMove = 0.01f;

        var currVol = src.volume;

        var t = 0.0f;

        while (t < 1.0f)
        {
            // Example: with timeToMove 2, t rises by about 0.5 per second, so the fade takes
            // roughly two seconds.
            t += Time.deltaTime / timeToMove;
            src.volume = Mathf.Lerp(currVol, targetVol, t);
            yield return null;
        }

        // Sets the exact target once the loop exits.
        src.volume = targetVol;
    }
}
