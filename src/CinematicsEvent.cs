using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CinematicsEvent : MonoBehaviour
{
    [SerializeField]
    ProCamera2DCinematics cinematics;

    // Start is called before the first frame update
    [SerializeField]
    private void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Any collider staying inside replays the cinematic as soon as it stops. There is no tag
        // filter.
        if (!cinematics.IsPlaying)
        {
            cinematics.Play();
        }
    }
}
