/*
 * Forwards animation or UI event calls to the global AudioManager, passing false or true as the
 * overwrite argument to Play and PlayOneShot.
 */
using UnityEngine;

public class EventSounds : MonoBehaviour
{
    public void Play(string name)
    {
        AudioManager.instance.Play(name, false);
    }

    public void PlayOverwrite(string name)
    {
        AudioManager.instance.Play(name, true);
    }

    public void PlayOneShot(string name)
    {
        AudioManager.instance.PlayOneShot(name, false);
    }

    public void PlayOneShotOverwrite(string name)
    {
        AudioManager.instance.PlayOneShot(name, true);
    }
}
