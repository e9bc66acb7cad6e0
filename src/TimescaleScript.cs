/*
 * Records Time.timeScale, then forces it back to 1 every frame.
 */
using UnityEngine;

public class TimescaleScript : MonoBehaviour
{
    private float currentTimeScale;

    void Start()
    {

    }

    void Update()
    {
        currentTimeScale = Time.timeScale;
        Time.timeScale = 1;
    }
}
