/*
 * Keeps a plant's animator and layer in step with the age stage reported by its FiveStageAger.
 * Awake builds a state machine with one state per stage. OnEnable reads the ager's stage one frame
 * later and enters the matching state. Update polls the ager and reruns AgeChecker whenever the
 * live stage differs from the cached one. AgeChecker resets fade colours, restores the glowbug
 * layer and switches state, and the state Enter and Update methods then choose animations or the
 * death layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MonsterLove.StateMachine;
using UnityEngine.UI;

public class DecorationPlant : GhostActor
{
    [Header("Animator")]
    public Animator animator;

    public enum States
    {
        Infant,
        Young,
        Prime,
        Old,
        Death
    }
    public StateMachine<States> fsm;

    [Header("FiveStageAger Properties")]
    [SerializeField] public FiveStageAger fiveStageAger;
    /// <summary>
    /// Copy of the ager's stage as of the last check; Update compares it with the live value to
    /// detect a change.
    /// </summary>
    public FiveStageAger.AgeStage ageStage;

    private void Awake()
    {
        fsm = StateMachine<States>.Initialize(this);
        ageStage = fiveStageAger.startStage;
    }

    private void OnEnable()
    {
        StartCoroutine(InitState());
    }

    private IEnumerator InitState()
    {
        // Waits one frame before reading the ager's stage.
        yield return null;
        ageStage = fiveStageAger.ageStage;
        // The argument is this class's ChangeState method, which maps the cached stage to a state.
        fsm.ChangeState(ChangeState());
        AgeChecker();
    }

    private States ChangeState()
    {
        // The mapping is by matching enum member, and any value outside the five cases falls back
        // to Infant.
        switch ((int)ageStage)
        {
            case (int)FiveStageAger.AgeStage.Infant:
                return States.Infant;
            case (int)FiveStageAger.AgeStage.Young:
                return States.Young;
            case (int)FiveStageAger.AgeStage.Prime:
                return States.Prime;
            case (int)FiveStageAger.AgeStage.Old:
                return States.Old;
            case (int)FiveStageAger.AgeStage.Death:
                return States.Death;
            default:
                return States.Infant;
        }    
    }

    private void AgeChecker()
    {
        ResetProperties();
        gameObject.layer = GameManager.instance.glowbug_layer_value;
        switch((int)fiveStageAger.ageStage)
        {
            case (int) FiveStageAger.AgeStage.Infant:
                // Each case changes state only when it differs, so the Enter method of the current
                // state doesn't run a second time.
                if (fsm.State != States.Infant)
                {
                    fsm.ChangeState(States.Infant);
                }
                break;
            case (int)FiveStageAger.AgeStage.Young:
                if (fsm.State != States.Young)
                {
                    fsm.ChangeState(States.Young);
                }
                break;
            case (int)FiveStageAger.AgeStage.Prime:
                if (fsm.State != States.Prime)
                {
                    fsm.ChangeState(States.Prime);
                }
                break;
            case (int)FiveStageAger.AgeStage.Old:
                if (fsm.State != States.Old)
                {
                    fsm.ChangeState(States.Old);
                }
                break;
            case (int)FiveStageAger.AgeStage.Death:
                if (fsm.State != States.Death)
                {
                    fsm.ChangeState(States.Death);
                }
                break;
        }
        // Caching after the switch means Update will not call AgeChecker again until the ager's
        // stage moves.
        ageStage = fiveStageAger.ageStage;
    }

    private void Update()
    {
        // Once the cached stage is Death, no further checks run, so a dead plant keeps the layer
        // that Death_Enter set.
        if(ageStage != fiveStageAger.ageStage && ageStage != FiveStageAger.AgeStage.Death)
        {
            AgeChecker();
        }
    }

    protected void ResetProperties()
    {
        // Every fade object has its Image and SpriteRenderer tint set back to opaque white,
        // whichever of them it has.
        foreach (GameObject go in fiveStageAger.fadeGameObjects)
        {
            if (go.GetComponent<Image>() != null)
            {
                go.GetComponent<Image>().color = Color.white;
            }

            if (go.GetComponent<SpriteRenderer>() != null)
            {
                go.GetComponent<SpriteRenderer>().color = Color.white;
            }
        }
    }

    #region Infant State
    void Infant_Enter()
    {
        // Plays YoungToInfant on entering Infant unless the animator is currently on its Prime
        // clip.
        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Prime"))
        {
            animator.Play("YoungToInfant");
        }
    }

    void Infant_Update()
    {
    }
    #endregion

    #region Young State
    void Young_Enter()
    {
        // The InfantToYoung transition plays only when coming from the Infant clip; from any other
        // clip the animator is left alone.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Infant"))
        {
            animator.Play("InfantToYoung");
        }
    }

    void Young_Update()
    {
    }
    #endregion

    #region Prime State
    void Prime_Update()
    {
        // Checked every frame while in Prime, so a plant whose animator still shows Infant jumps
        // straight to Prime.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Infant"))
        {
            animator.Play("Prime");
        }
    }
    #endregion

    #region Old State
    void Old_Update()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Infant"))
        {
            animator.Play("Old");
        }
    }
    #endregion

    #region Dead State
    void Death_Enter()
    {
        // Death moves the plant off the glowbug layer onto IgnoreDefaults.
        gameObject.layer = LayerMask.NameToLayer("IgnoreDefaults");
    }
    #endregion
}
