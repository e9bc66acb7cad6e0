/*
 * Holds Inspector-editable player settings, serializable so Unity stores it inside another
 * component: ability flags, forced move and jump amounts, an animation name, and a target point
 * with a speed.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerDisablerProperties
{
    

    [SerializeField] public bool playerCanAnimate;
    [SerializeField] public bool playerCanMove;
    [SerializeField] public bool playerCanJump;
    [SerializeField] public bool playerCanWalk;
    [SerializeField] public bool playerCanShift;
    [SerializeField] public bool playerCanShoot;
    [SerializeField] public bool playerForceMove;
    [SerializeField] public float playerForceMoveValue;
    [SerializeField] public bool playerForceJump;
    [SerializeField] public float playerForceJumpValue;
    [SerializeField] public string animationPlay;

    [SerializeField] public bool moveToPoint;
    [SerializeField] public bool moveToPointTrigger;
    [SerializeField] public float moveToPointSpeed;
    [SerializeField] public Vector2 point;
    /// <summary>
    /// Starts at -1, while the other fields start false, zero or null.
    /// </summary>
    [SerializeField] public float playerAccelValue = -1;

}
