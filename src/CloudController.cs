/*
 * Plays the cloud's "Burst" animation when a collider whose object name contains "Meteor" enters
 * its trigger, and returns it to "Idle" on each player respawn. The respawn listener is added one
 * frame after enabling and removed on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class CloudController : MonoBehaviour
{
    Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable() {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetScript);
    }

    /// <summary>
    /// Yields one frame before subscribing, so the listener is added on a later frame than
    /// OnEnable.
    /// </summary>
    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetScript);
    }
    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetScript);
    }

    void ResetScript()
    {
        animator.Play("Idle");
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        

        if (!gameObject.activeSelf) return;
        print(collision.gameObject.name);
        // Substring matching also accepts names such as "Meteor (1)" given to instantiated copies.
        if (collision.gameObject.name.Contains("Meteor"))
        {
            animator.Play("Burst");
        }
    }
}
