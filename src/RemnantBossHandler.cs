/*
 * Trigger zone that switches the boss to setStageNum while the player stays in it and applies this
 * zone's stage settings. It does this once, until the player respawns or the zone is re-enabled.
 * Stage 1 passes the arm mask and attacker counts, using FirstSetActiveArms on the first zone so
 * its setup replaces any running one. Stage 2 turns off arm picks and sets the clap cooldown. The
 * serialized FMOD parameter helper is told to transition only when the stage number goes up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class RemnantBossHandler : MonoBehaviour
{
    [SerializeField]
    private RemnantBoss remnantBoss;

    [SerializeField]
    private bool isFirstHandler;
    [SerializeField]
    private bool isTriggered;
    [SerializeField]
    private bool isInstantRetract;

    [Header("Set Stage Properties")]
    [SerializeField]
    private int setStageNum;

    [Header("Stage 1 Properties")]
    [SerializeField]
    public bool[] activeArm;
    [SerializeField]
    private int minNumOfAttackingArms = 1;
    [SerializeField]
    private int maxNumOfAttackingArms = 1;

    [Header("Stage 2 Properties")]
    [SerializeField]
    public float clapAttackCD;

    [Header("Sound Properties")]
    [SerializeField]
    private Ageless.AlterFMODParameter alterFMODParameter;

    private void Awake()
    {
        // An empty arm mask means every arm the boss has may attack.
        if (activeArm.Length < 1)
        {
            activeArm = new bool[remnantBoss.armLocations.Length];
            for (int i = 0; i < remnantBoss.armLocations.Length; i++)
            {
                activeArm[i] = true;
            }
        }
    }

    private void OnEnable()
    {
        ResetTriggeredState();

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
        isTriggered = false;
    }

    private void SetRemnantBoss(Collider2D collision)
    {
        // Only the player's own collider counts; other objects in the zone are ignored.
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            if (isTriggered) return;
            print("SetRemnantBoss");
            isTriggered = true;

            // This is checked before currBossStage is overwritten, so re-entering the same stage
            // or going back plays no transition.
            if (remnantBoss.currBossStage < setStageNum)
            {
                if (alterFMODParameter != null)
                {
                    alterFMODParameter.TrackTransition();
                }
            }

            remnantBoss.currBossStage = setStageNum;

            switch (setStageNum)
            {
                case 1:
                    if (!isFirstHandler)
                    {
                        remnantBoss.SetActiveArms(minNumOfAttackingArms, maxNumOfAttackingArms, activeArm, isInstantRetract);
                    }
                    else
                    {
                        remnantBoss.FirstSetActiveArms(minNumOfAttackingArms, maxNumOfAttackingArms, activeArm, isInstantRetract);
                    }
                    break;
                case 2:
                    remnantBoss.SetActiveArms(0, 0);
                    remnantBoss.SetClapProperties(clapAttackCD);
                    break;
                // Any other stage number still sends this zone's arm settings.
                default:
                    remnantBoss.SetActiveArms(minNumOfAttackingArms, maxNumOfAttackingArms, activeArm, isInstantRetract);
                    break;
            }
        }
    }

    /// <summary>
    /// Because this uses Stay rather than Enter, the zone fires again once a respawn clears
    /// isTriggered, even if the player never left.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        SetRemnantBoss(collision);
    }
}
