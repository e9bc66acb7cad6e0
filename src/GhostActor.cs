/*
 * Holds a ghost flag, a ghost tint and a death-zone flag; GhostDeath arms ghostDeath_timer from
 * ghostDeathDuration, and subclasses can override each hook. Disabling clears the death-zone flag
 * so a reused object starts outside any zone.
 */
using UnityEngine;

public class GhostActor : MonoBehaviour
{
    [Header("Ghost Properties")]
    public bool isStartGhost = false;
    public bool isGhost = false;
    public bool isInDeathZone = false;
    [SerializeField] public Color ghostColor;
    [SerializeField] protected float ghostDeath_timer = 0;
    [SerializeField] protected float ghostDeathDuration = 0.5f;  //do not modify

    protected virtual void OnDisable()
    {
        isInDeathZone = false;
    }

    public virtual void GhostDeath()
    {
        ghostDeath_timer = ghostDeathDuration;
    }

    public virtual void SetIsInDeathZone(bool val)
    {
        isInDeathZone = val;
    }
}
