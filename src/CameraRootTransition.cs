/*
 * After the player enters this trigger, waits an optional delay and for the camera to stop moving.
 * Then eases ProCamera2DParallax's root position toward the camera over transitionDuration
 * unscaled seconds.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraRootTransition : MonoBehaviour
{
    [SerializeField]
    private float secondsUntilStartTransition;
    [SerializeField]
    private float transitionDuration;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            StartCoroutine(Transition());
        }
    }

    IEnumerator Transition()
    {
        yield return null;
        if (secondsUntilStartTransition > 0)
        {
            yield return new WaitForSeconds(secondsUntilStartTransition);
        }
        yield return new WaitUntil(() => !Camera.main.GetComponent<ProCamera2D>().IsMoving);
        // A non-positive duration is replaced by 0.01 and kept in the field, so the division below
        // never uses zero.
        if (transitionDuration <= 0)
        {
            transitionDuration = .01f;
        }
        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.unscaledDeltaTime / transitionDuration;
            // Lerp starts from the current root each frame, so the motion is front-loaded, and
            // once t reaches 1 the root lands on the camera. With duration 0.5 at 60 fps, t gains
            // about 0.033 per frame, so the transition takes about 30 frames.
            Camera.main.GetComponent<ProCamera2DParallax>().RootPosition = Vector3.Lerp(Camera.main.GetComponent<ProCamera2DParallax>().RootPosition, Camera.main.transform.position, t);
            yield return null;
        }
    }
}
