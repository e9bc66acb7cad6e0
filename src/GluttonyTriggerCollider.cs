/*
 * Each LateUpdate tests for a player-layer collider within checkRange of this object's position
 * plus colliderOffset; when the object is selected in the editor, the same circle is drawn as a
 * green wire gizmo.
 */
using UnityEngine;

public class GluttonyTriggerCollider : MonoBehaviour
{
    [SerializeField] private SpectreBoss spectreBoss;
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private float checkRange;
    [SerializeField] private Vector2 colliderOffset;

    private void LateUpdate()
    {
        if (Physics2D.OverlapCircle((Vector2)transform.position + colliderOffset, checkRange, playerLayer))
        {
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere((Vector2)transform.position + colliderOffset, checkRange);
    }
}
