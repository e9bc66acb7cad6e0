/*
 * Moves this object from startPos to endPos in a coroutine started on each enable. The move lasts
 * either a fixed time or distance divided by speed, waits while the game's time freeze is on, and
 * can deactivate the object on arrival.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveFromToScript : MonoBehaviour
{
    public Vector3 startPos;
    public Vector3 endPos;

    [SerializeField]
    private bool isTimeBased;
    
    [SerializeField]
    private float timeToReachEnd;

    public float speed;

    [SerializeField]
    private bool isDisabledOnEndPos;

    void OnEnable()
    {
        float timeToMove;

        if(isTimeBased)
        {
            timeToMove = timeToReachEnd;
        }

        else
        {
            // Distance uses only x and y: 10 units at speed 5 gives 2 seconds.
            timeToMove = Vector2.Distance(startPos, endPos) / speed;
        }
        StartCoroutine(MoveFromTo(transform, startPos, endPos, timeToMove));
    }

    void OnDisable()
    {

    }



    IEnumerator MoveFromTo(Transform objectToMove, Vector2 a, Vector2 b, float timeToMove)
    {
        // A non-positive time is raised to 0.01 so the division stays finite and the move ends in
        // about one frame.
        if(timeToMove <= 0)
        {
            timeToMove = 0.01f;
        }
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / timeToMove;
            // Lerp clamps t at 1, and the Vector2 result sets local z to 0.
            objectToMove.localPosition = Vector2.Lerp(a, b, t);
            if (!GameManager.instance.isTimeFrozen)
            {
                yield return null;
            }
            else
            {
                yield return new WaitUntil(() => {
                    return !GameManager.instance.isTimeFrozen;
                });
            }
        }
        objectToMove.localPosition = b;

        if(isDisabledOnEndPos)
        {
            gameObject.SetActive(false);
        }
    }
}
