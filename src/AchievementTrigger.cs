/*
 * Lets one object unlock a single serialized Steam achievement when it is enabled, when it is
 * disabled, or when the player enters its 2D trigger, depending on three inspector flags. Each
 * route passes the id to the shared AchievementManager, and does nothing if that manager is
 * absent.
 */
using UnityEngine;
using Steamworks;

public class AchievementTrigger : MonoBehaviour
{
    [SerializeField]
    string achievementId;

    [SerializeField]
    bool activateOnEnable, activateOnDisable, activateOnTriggerEnter;

    private void OnEnable()
    {
        if (activateOnEnable)
        {
            ActivateAchievement();
        }
    }

    private void OnDisable()
    {
        if (activateOnDisable)
        {
            ActivateAchievement();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (!activateOnTriggerEnter)
        {
            return;
        }

        // Only the player's own GameObject counts. Other colliders entering the trigger are
        // ignored.
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            ActivateAchievement();
        }
    }

    private void ActivateAchievement()
    {
        if (GameManager.instance.achievementManager != null)
        {
            GameManager.instance.achievementManager.ActivateAchievement(achievementId);
        }
    }
}
