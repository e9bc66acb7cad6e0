/*
 * Marks an ageable object's meter as ready while the age cursor overlaps its trigger area. On
 * enter from a "Cursor"-tagged collider, it sets readyToAge on the TwoStageAger and FiveStageAger
 * of AgeMeter, whichever are present. On exit, it clears readyToAge and also the tickUp and
 * tickDown flags that AgeCursor sets while a button is held, so leaving the area stops any aging
 * in progress. AgeCursor finds this component through hoveredGameObject and reads shiftProperties
 * from it.
 */
using UnityEngine;

public class AgeAoe : MonoBehaviour
{
    public GameObject AgeMeter;
    /// <summary>
    /// AgeCursor reads isImmobile from here to decide whether the cursor pins in place while
    /// pressed. It may be null.
    /// </summary>
    public ShiftProperties shiftProperties;

    void Start()
    {
    }

    void Update()
    {

    }

    private void OnTriggerEnter2D(Collider2D other)
    {

        if (other.tag == "Cursor")
        {
            //FOR 2 STAGE
            if (AgeMeter.GetComponent<TwoStageAger>() != null)
            {
                // Only ever switches false to true, so repeated enters leave the flag set.
                if (AgeMeter.GetComponent<TwoStageAger>().readyToAge == false)
                {
                    AgeMeter.GetComponent<TwoStageAger>().readyToAge = true;
                }
            }

            //FOR 5 STAGE
            if (AgeMeter.GetComponent<FiveStageAger>() != null)
            {
                if (AgeMeter.GetComponent<FiveStageAger>().readyToAge == false)
                {
                    AgeMeter.GetComponent<FiveStageAger>().readyToAge = true;
                }
            }
        }

    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Cursor")
        {
            //FOR 5 STAGE
            if (AgeMeter.GetComponent<FiveStageAger>() != null)
            {
                // All three flags are cleared together, so a held button cannot keep ticking after
                // the cursor leaves.
                AgeMeter.GetComponent<FiveStageAger>().readyToAge = false;
                AgeMeter.GetComponent<FiveStageAger>().tickUp = false;
                AgeMeter.GetComponent<FiveStageAger>().tickDown = false;
            }

            //FOR 2 STAGE
            if (AgeMeter.GetComponent<TwoStageAger>() != null)
            {
                AgeMeter.GetComponent<TwoStageAger>().readyToAge = false;
                AgeMeter.GetComponent<TwoStageAger>().tickUp = false;
                AgeMeter.GetComponent<TwoStageAger>().tickDown = false;
            }
        }
    }
}
