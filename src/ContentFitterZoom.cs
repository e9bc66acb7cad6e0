using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using UnityEngine;

/// <summary>
/// Zooms the content fitter to newWidth while the player is in this trigger. Waits and steps use
/// unscaled time, so the zoom still runs when timeScale is 0.
/// </summary>
public class ContentFitterZoom : MonoBehaviour
{
    [SerializeField] //Target orthographicSize camera should be at in this zone
    private float newWidth;
    [SerializeField] //Delay when player enters, before zoom; Zoom will stop if player exits zone even when delay is going.
    private float secondsUntilStartTransition;
    [SerializeField] //how long it takes to zoom to newWidth in seconds
    private float transitionDuration;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            // Re-entering restarts the wait from zero instead of running two zooms at once.
            StopAllCoroutines();
            StartCoroutine(Transition());
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            // Leaving cancels a pending or running zoom, and the width stays wherever it had
            // reached.
            StopAllCoroutines();
        }
    }
    private IEnumerator Transition()
    {
        //Wait for end of frame
        yield return null;

        //Wait for the amount of time in seconds set in secondsUntilStartTransition
        if (secondsUntilStartTransition > 0)
        {
            yield return new WaitForSecondsRealtime(secondsUntilStartTransition);
        }

        //Wait until Camera is not moving before proceeding
        yield return new WaitUntil(() => !Camera.main.GetComponent<ProCamera2D>().IsMoving);

        //minimum transition duration must be 0.01 duration, cannot be 0.00 or lower
        if (transitionDuration <= 0)
        {
            // Keeps the division below from being by zero. This overwrites the serialized value.
            transitionDuration = 0.01f;
        }

        //The current ortho value of the Camera and starting point of the lerp (old size)
        float oriVal = Camera.main.GetComponent<ProCamera2DContentFitter>().TargetWidth;

        //This will always be between 0 and 1, updated by the while loop below (0-100%)
        float t = 0;

        //For each frame, we get t which is the percent that we should be from old to new
        while (t < 1) //While we haven't zoomed fully yet
        {
            //Update t to new value
            t += Time.unscaledDeltaTime / transitionDuration;

            // Lerp clamps t. For example, duration 0.5 at 60 fps adds about 0.033 per frame and
            // finishes in about 30 frames.
            Camera.main.GetComponent<ProCamera2DContentFitter>().TargetWidth = Mathf.Lerp(oriVal, newWidth, t);

            //End of frame, continue while loop next frame if incomplete
            yield return null;
        }

        // Sets the exact target once the loop ends.
        Camera.main.GetComponent<ProCamera2DContentFitter>().TargetWidth = newWidth;
    }
}
