/*
 * Supplies a center point, caching its own transform as the fallback when none is assigned.
 */
using UnityEngine;

public class ViTeleportCollider : MonoBehaviour, ICenterPoint
{
    public Player vi;

    [SerializeField]
    private Transform centerPoint;

    public Transform GetCenterPoint()
    {
        if (centerPoint == null)
        {
            centerPoint = transform;
        }
        return centerPoint;
    }
}
