/*
 * Each frame it reads the linked plant's age stage and slides currentPosition toward the young or
 * old anchor at moveSpeed units per second. In any other stage it stays where it is.
 */
using UnityEngine;

public class PlantPlatform : MonoBehaviour 
{
    public TwoStageAger.AgeStage ageStage;

    public GameObject plantScript;

    public Transform currentPosition;
    public Transform youngTransform;
    public Transform oldTransform;

    public float moveSpeed;

    void Start()
    {
       ageStage = plantScript.GetComponent<TwoStageAger>().ageStage;
    }

    void Update()
    {
        // The stage is fetched again every frame, so a change in the plant's age starts the slide
        // at once.
        ageStage = plantScript.GetComponent<TwoStageAger>().ageStage;

        if(ageStage == TwoStageAger.AgeStage.Youngest)
            currentPosition.localPosition = Vector3.MoveTowards(currentPosition.localPosition, youngTransform.localPosition, moveSpeed * Time.deltaTime);  
            
        if(ageStage == TwoStageAger.AgeStage.Oldest)
            currentPosition.localPosition = Vector3.MoveTowards(currentPosition.localPosition, oldTransform.localPosition, moveSpeed * Time.deltaTime);
    }

    void OnTriggerEnter2D(Collider2D other) 
    {
        if(other.tag == "Player")
        {

        }
    }
}
