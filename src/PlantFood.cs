/*
 * Lets a hungry rhino eat this plant. When a rhino targeting this plant stays in the trigger, a
 * one-frame coroutine marks the rhino as eating and no longer hungry, then asks the plant's ager
 * to go one stage younger.
 */
using System.Collections;
using UnityEngine;

public class PlantFood : MonoBehaviour
{
    [SerializeField] public TwoStageAger twoStageAger;
    [SerializeField] IEnumerator enumerator;

    void Awake(){}
    void Start(){}
    void Update(){}

    void OnTriggerStay2D(Collider2D collision)
    {
        RhinoEnemy rhinoScript = collision.GetComponent<RhinoEnemy>();

        if(rhinoScript != null && rhinoScript.isHungry && !rhinoScript.isEating && rhinoScript.foodTarget == this.gameObject && !rhinoScript.isLaunching)
        {
            // The null check makes sure only one eating coroutine is pending at a time.
            if(enumerator == null)
            {
                enumerator = PlantEaten(rhinoScript);
                StartCoroutine(enumerator);
            }
        }
    }

    IEnumerator PlantEaten(RhinoEnemy rhinoEnemy)
    {
        // The rhino's conditions are not checked again after this one-frame wait.
        yield return null; 

        rhinoEnemy.isEating = true;
        rhinoEnemy.isHungry = false;
        twoStageAger.AgeChanger(twoStageAger.ageStage - 1);
        enumerator = null;
    }

    void OnTriggerExit2D(Collider2D collision){}



}
