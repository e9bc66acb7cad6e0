/*
 * When the boss first stays inside this trigger, passes it this object's charge waypoints, with
 * isTriggered keeping it to once; it does nothing when a VestigeBossPlayerChargeTrigger on the
 * same object hands over the waypoints on player entry instead.
 */
using System.Collections.Generic;
using UnityEngine;
public class VestigeBossChargeHandler : MonoBehaviour
{
    public List<Transform> chargeWayPoints;
    [SerializeField] bool isTriggered;

    void OnTriggerStay2D(Collider2D collision)
    {
        if(!gameObject.activeSelf)
        {
            return;
        }

        if(GetComponent<VestigeBossPlayerChargeTrigger>() != null)
        {
            return;
        }

        if (collision.GetComponent<VestigeBoss>() != null)
        {
            if (isTriggered)
            {
                return;
            }
            isTriggered = true;
            VestigeBoss vestigeBoss = collision.GetComponent<VestigeBoss>();
            vestigeBoss.SetChargeWayPoints(chargeWayPoints);
        }
    }
}
