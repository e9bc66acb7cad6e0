/*
 * Forwards animator event calls to the AudioManagerActor on the same object, passing false from
 * Play and true from PlayOverwrite to its Play2.
 */
using UnityEngine;

[RequireComponent(typeof(AudioManagerActor))]
public class EventSoundsActor : MonoBehaviour
{
    // Class for calling audio events through animator

    [SerializeField] AudioManagerActor audioManagerActor;

    private void Awake()
    {
        audioManagerActor = GetComponent<AudioManagerActor>();
    }

    public void Play(string name)
    {
        audioManagerActor.Play2(name, false);
    }

    public void PlayOverwrite(string name)
    {
        audioManagerActor.Play2(name, true);
    }
}
