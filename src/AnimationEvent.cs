/*
 * Plays one named animator state on enable, once the player overlaps the trigger, or both,
 * depending on serialized flags. isTriggered limits the player route to one play per enable,
 * because OnEnable clears it. The overwrite flag chooses between Play with just the state name and
 * Play with an explicit layer and time.
 */
using UnityEngine;

public class AnimationEvent : MonoBehaviour
{
    [SerializeField]
    private string animationName;
    [SerializeField]
    private int animationLayer;
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private bool isOverwriteSameAnimation;
    [SerializeField]
    private bool isTriggered;
    [SerializeField]
    private bool isOnGameObjEnabled;
    [SerializeField]
    private bool isOnPlayerTriggered;

    void Awake()
    {
        if(animator == null)
        {
            // Falls back to an Animator on the same object when none is assigned.
            animator = GetComponent<Animator>();
        }
    }

    private void OnEnable()
    {
        // Clearing here lets the player trigger fire again after each re-enable.
        isTriggered = false;
        if (isOnGameObjEnabled)
        {
            CallAnimation();
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (!isOnPlayerTriggered)
        {
            return;
        }

        if (isTriggered)
        {
            return;
        }

        if (collision.GetComponent<Player>() != null)
        {
        // Only the player's overlap uses up the trigger.
        isTriggered = true;

        CallAnimation();
        }
    }

    /// <summary>
    /// The serialized layer is used only on the overwrite path. The plain path passes just the
    /// name.
    /// </summary>
    void CallAnimation()
    {
        if (!isOverwriteSameAnimation)
        {
            animator.Play(animationName);
        }
        else
        {
            animator.Play(animationName, animationLayer, -1);
        }
    }
}
