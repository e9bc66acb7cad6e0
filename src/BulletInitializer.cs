/*
 * Records where each listed object stands on Awake and, while enabled, listens for GameManager's
 * player-respawn event. On each respawn it waits one frame, then deactivates every object, moves
 * it back and reactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletInitializer : MonoBehaviour
{
    [SerializeField]
    private GameObject[] gameObjects;
    [SerializeField]
    private Vector2[] original_loc;

    void Awake()
    {
        original_loc = new Vector2[gameObjects.Length];
        for(int i = 0; i < gameObjects.Length; i++)
        {
            original_loc[i] = (Vector2)gameObjects[i].transform.position;
        }
    }

    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetGameObject);
    }

    IEnumerator AddListener()
    {
        // Subscribing is deferred by one frame, while OnDisable unsubscribes immediately.
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetGameObject);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetGameObject);
    }

    void ResetGameObject()
    {
        StartCoroutine(ResetGameObjectsCoroutine());
    }

    IEnumerator ResetGameObjectsCoroutine()
    {
        yield return null;
        for (int i = 0; i < gameObjects.Length; i++)
        {
            // For an object that was active, toggling it off and on around the move runs its
            // OnDisable and OnEnable, so its components reset as it returns to the start point.
            gameObjects[i].SetActive(false);
            gameObjects[i].transform.position = original_loc[i];
            gameObjects[i].SetActive(true);
        }
    }
}
