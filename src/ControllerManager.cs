/*
 * Holds Inspector-visible controller fields; the class declares no methods.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Rewired;

public class ControllerManager : MonoBehaviour
{
    public List<String> controllers;
    [SerializeField]
    private bool wasControllerConnected;
    [SerializeField]
    private int checkDelayDur = 2;

}
