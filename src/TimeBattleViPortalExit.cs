/*
 * Exit portal that starts hidden and plays its "Close" animation when the linked trigger's
 * recorded player leaves its area.
 */
using UnityEngine;

public class TimeBattleViPortalExit : MonoBehaviour
{
    [SerializeField]
    private TimeBattleRecordTrigger timeBattleRecordTrigger;

    private Animator anim;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        // Hidden from the start until TimeBattleViPortalTrigger activates it after its countdowns.
        gameObject.SetActive(false);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (collision.transform == timeBattleRecordTrigger.recordedPlayer.transform)
        {
            anim.Play("Close");
        }
    }

    private void DisableSelf()
    {
        gameObject.SetActive(false);
    }
}
