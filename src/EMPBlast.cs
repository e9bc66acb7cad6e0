/*
 * Disables any Laser whose collider enters this trigger and destroys its own object when the
 * player respawns. The respawn subscription is added one frame after enabling and removed on
 * disable, so a blast that is deactivated rather than destroyed stops listening.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EMPBlast : MonoBehaviour
{
    private void OnEnable() 
    {
        if(gameObject.activeSelf) StartCoroutine(AddListener());
    }

    private void OnDisable() 
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
    }

    private IEnumerator AddListener()
    {
        yield return null;

        GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableSelf);
    }

    private IEnumerator RemoveListener()
    {
        yield return null;

        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
    }

    private void Update()
    {
    }

    private void OnTriggerEnter2D(Collider2D collision) 
    {
        if(collision.GetComponent<Laser>() != null)
        {
            collision.GetComponent<Laser>().DisableLaser();
        }
    }

    public void DisableSelf()
    {
        Destroy(gameObject);
    }
}
