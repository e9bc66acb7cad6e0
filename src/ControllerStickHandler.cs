/*
 * Zeroes a stick reading shorter than the dead zone: (0.1, 0.1) with 0.2 gives zero, since its
 * magnitude is about 0.14.
 */
using UnityEngine;

public class ControllerStickHandler
{
    public static Vector2 CheckDeadZone(float x, float y, float deadZone)
    {
        //SHOULD ONLY BE USED FOR CONTROLLERS

        Vector2 controllerVector = new Vector2(x, y);

        if (controllerVector.magnitude < deadZone)
        {
            return Vector2.zero;
        }

        return controllerVector;
    }
}
