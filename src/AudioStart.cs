/*
 * Starts one named event from an AudioManagerActor. Depending on two inspector flags, it does so a
 * frame after this object is enabled, or when a collider carrying a Player component enters its
 * trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioStart : MonoBehaviour
{
    [SerializeField]
    private AudioManagerActor audioManagerActor;
    [SerializeField]
    private string audioName;
    [SerializeField]
    private bool onGameObjectEnable;
    [SerializeField]
    private bool onTriggerEntered;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnEnable()
    {
        if (onGameObjectEnable)
        {
            StartCoroutine(DelayOnEnableStart());
        }
    }

    /// <summary>
    /// Waiting one frame lets AudioManagerActor.Start create its instances when both objects load
    /// in the same frame.
    /// </summary>
    IEnumerator DelayOnEnableStart()
    {
        yield return null;
        audioManagerActor.FindEventInstance(audioName).start();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (gameObject.activeSelf == false || onTriggerEntered == false)
        {
            return;
        }

        if (collision.GetComponent<Player>() != null)
        {
            audioManagerActor.FindEventInstance(audioName).start();
        }
    }
}
