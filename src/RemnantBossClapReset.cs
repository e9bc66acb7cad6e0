/*
 * Trigger zone that restores the boss's original clap cooldown the first time a clap arm's
 * collider stays inside it. A player respawn clears the flag and deactivates the zone. The respawn
 * listener is added one frame after enabling and removed on disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class RemnantBossClapReset : MonoBehaviour
{
    [SerializeField]
    private RemnantBoss remnantBoss;

    [SerializeField]
    private bool isTriggered;

    private void OnEnable()
    {
        isTriggered = false;
        if (this.gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTriggeredState);
    }

    private IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetTriggeredState);
    }

    private IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTriggeredState);
    }

    private void ResetTriggeredState()
    {
        print("ResetTriggeredState");
        isTriggered = false;
        this.gameObject.SetActive(false);

    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.GetComponent<RemnantBossClap>() != null)
        {
            // Only the first contact counts until a respawn or re-enable resets isTriggered.
            if (isTriggered) return;
            isTriggered = true;
            remnantBoss.ResetClapProperties();
        }
    }
}
