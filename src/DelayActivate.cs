/*
 * Once a collider tagged Player stays in this trigger, the component waits delayDuration seconds
 * of scaled time. It then activates or deactivates delayedGameObject, according to
 * activateGameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DelayActivate : MonoBehaviour
{
    [Header("DelayActivate Properties")]
    [SerializeField] private float delayDuration;
    [SerializeField] private bool isActivated;

    [Header("GameObject Properties")]
    [SerializeField] private bool activateGameObject;
    [SerializeField] private GameObject delayedGameObject;


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if(collision.tag == "Player" && !isActivated)
        {
            // The latch is set before the coroutine starts and is never cleared here, so the delay
            // runs once per component.
            isActivated = true;
            StartCoroutine(StartActivation());
        }
    }

    private IEnumerator StartActivation()
    {
        // WaitForSeconds follows Time.timeScale, so a slowed or frozen game stretches the delay.
        yield return new WaitForSeconds(delayDuration);
        if(activateGameObject)
        {
            delayedGameObject.SetActive(true);
        }
        else
        {
            delayedGameObject.SetActive(false);
        }
    }
}
