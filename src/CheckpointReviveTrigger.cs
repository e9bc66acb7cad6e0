/*
 * Forwards enter and stay trigger events to the Checkpoint found on this object or its parents at
 * Awake, skipping calls while this object is inactive.
 */
using UnityEngine;

public class CheckpointReviveTrigger : MonoBehaviour
{
    [SerializeField]
    private Checkpoint checkpoint;

    private void Awake()
    {
        checkpoint = GetComponentInParent<Checkpoint>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        checkpoint.TriggerEnter(collision);
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        checkpoint.TriggerStay(collision);
    }
}
