/*
 * Drives a rhino's reactions to whatever stays inside its targeting trigger. A prime rhino starts
 * charging at the player, when both share the same ghost state, or at vi. A young rhino gets
 * hungry for the first fully aged PlantFood it sees and drops it once that food is no longer at
 * that stage or leaves. Nothing in the stay handler runs while time is frozen or the rhino is
 * launching or ion-frozen.
 */
using UnityEngine;

public class RhinoTargeting : MonoBehaviour
{
    [SerializeField] private bool debug;
    [SerializeField] private RhinoEnemy rhinoEnemy;


    void Start()
    {
        // Falls back to a RhinoEnemy on this object or a parent when none is assigned in the
        // inspector.
        if (rhinoEnemy == null)
            rhinoEnemy = GetComponentInParent<RhinoEnemy>();
    }


    void Update()
    {
        
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (GameManager.instance.isTimeFrozen || rhinoEnemy.isLaunching || rhinoEnemy.isIonFrozen)
            return;

        if (debug)
            print("collider " + other.gameObject.name);

        // A player must exist in GameManager whenever this runs, unlike vi, which is checked for
        // null.
        if (other.gameObject == GameManager.instance.player.gameObject && rhinoEnemy.ageStage == FiveStageAger.AgeStage.Prime)
        {
            if (GameManager.instance.player.isGhost != rhinoEnemy.isGhost)
                return;

            // ChargeUp starts only from idle: not charging up, charging or recovering.
            if (!rhinoEnemy.isChargingUp && !rhinoEnemy.isCharging && !rhinoEnemy.isRecovering)
            {
                rhinoEnemy.ChargeUp();

            }
        }

        if (GameManager.instance.vi != null && other.gameObject == GameManager.instance.vi.gameObject && rhinoEnemy.ageStage == FiveStageAger.AgeStage.Prime)
        {
            if (!rhinoEnemy.isChargingUp && !rhinoEnemy.isCharging && !rhinoEnemy.isRecovering)
            {
                rhinoEnemy.ChargeUp();

            }
        }

        if (other.tag == "Interactable" && rhinoEnemy.ageStage == FiveStageAger.AgeStage.Young)
        {
            if (debug)
                print("Interactable tag");

            if (other.GetComponent<PlantFood>() != null)
            {
                if (debug)
                    print("PlantFood found");

                // A ghost rhino returns here, ending the whole call.
                if (rhinoEnemy.isGhost)
                    return;

                // A rhino that is already hungry keeps its target, and foodTarget is only filled
                // when empty, so the first Oldest food found wins.
                if (other.GetComponent<PlantFood>().twoStageAger.ageStage == TwoStageAger.AgeStage.Oldest && !rhinoEnemy.isEating && !rhinoEnemy.isHungry)
                {
                    if (rhinoEnemy.foodTarget == null)
                        rhinoEnemy.foodTarget = other.gameObject;

                    if (debug)
                        print("isHungry");

                    if (!rhinoEnemy.isHungry)
                        rhinoEnemy.isHungry = true;
                }

                if (other.GetComponent<PlantFood>().twoStageAger.ageStage != TwoStageAger.AgeStage.Oldest && rhinoEnemy.foodTarget == other.gameObject && !rhinoEnemy.isEating)
                {
                    if (debug)
                        print("is not Hungry 2");
                    if (rhinoEnemy.isHungry)
                        rhinoEnemy.isHungry = false;

                    if (rhinoEnemy.foodTarget != null)
                        rhinoEnemy.foodTarget = null;
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Interactable" && rhinoEnemy.ageStage == FiveStageAger.AgeStage.Young)
        {
            if (collision.GetComponent<PlantFood>() != null)
            {
                if (debug)
                    print("is not Hungry");

                // Any PlantFood leaving clears hunger, even one that is not the target; foodTarget
                // is only cleared when it is the food leaving.
                if (rhinoEnemy.isHungry)
                    rhinoEnemy.isHungry = false;

                if (rhinoEnemy.foodTarget == collision.gameObject)
                    rhinoEnemy.foodTarget = null;
            }
        }
    }
}
