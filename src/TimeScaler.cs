/*
 * Fades Time.timeScale from startValue to endValue over timeToFinish each time the object is
 * enabled. Disabling stops the fade, and Update mirrors the live scale into an inspector field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeScaler : MonoBehaviour
{
    [SerializeField]
    private float currentTimeScale;

    [SerializeField]
    private float startValue;

    [SerializeField]
    private float endValue;

    [SerializeField]
    private float timeToFinish;

    void Start()
    {
    }

    private void Update()
    {
        currentTimeScale = Time.timeScale;
    }

    private void OnEnable()
    {
        StartCoroutine(MoveFromTo(startValue, endValue, timeToFinish));
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator MoveFromTo(float a, float b, float timeToMove)
    {
        // A non-positive duration becomes 0.01 so the division below is defined, making the fade
        // nearly instant.
        if (timeToMove <= 0)
        {
            timeToMove = 0.01f;
        }

        float t = 0f;
        while (t < 1)
        {
            // Time.deltaTime is itself scaled by timeScale, so as the scale drops each step
            // advances t less and the fade takes longer in real time.
            t += Time.deltaTime / timeToMove;
            Time.timeScale = Mathf.Lerp(a, b, t);

            // Stops early if the interpolated value already equals the target.
            if (Time.timeScale != b)
            {
                yield return null;
            }
            else
            {
                t = 1;
            }
        }

        // Sets the exact end value after the loop.
        Time.timeScale = b;
    }
}
