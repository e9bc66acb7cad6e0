/*
 * Starts an animation part-way through so copies of the same object do not play in sync. A
 * positive startOffsetValue sets a fixed normalized start time. At 0, the start is picked at
 * random between minDecimal and maxDecimal.
 */
using UnityEngine;

public class AnimationStartOffsetController : MonoBehaviour
{
    [SerializeField]
    [Range(0, 1)]
    private float startOffsetValue;
    [SerializeField]
    private string animationName;
    [SerializeField]
    [Range(0, 1)]
    private float minDecimal;
    [SerializeField]
    [Range(0, 1)]
    private float maxDecimal = 1.0f;

    void Awake()
    {
        // Keeps the random range valid. For example, min 0.9 with max 0.5 becomes min 0.5, so
        // every start is 0.5.
        if (minDecimal > maxDecimal)
        {
            minDecimal = maxDecimal;
        }   
    }

    void Start()
    {
        if (startOffsetValue > 0)
        {
            GetComponent<Animator>().Play(animationName, -1, startOffsetValue);
        }
        else
        {
            // The normalized start time falls between the two bounds. For example, with 0.2 and
            // 0.8, the animation begins somewhere from 20 to 80 percent through.
            GetComponent<Animator>().Play(animationName, -1, UnityEngine.Random.Range(minDecimal, maxDecimal));
        }
    }


    void Update()
    {
    }
}
