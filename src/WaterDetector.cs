/*
 * When a collider carrying an Actor enters, asks the parent's DynamicWater to splash at this
 * object's x using the Actor's vertical speed.
 */
using UnityEngine;

public class WaterDetector : MonoBehaviour
{
  private void OnTriggerEnter2D(Collider2D collision)
  {
    if (collision.GetComponent<Actor>() != null)
    {
      transform.parent.GetComponent<DynamicWater>().Splash(transform.position.x, collision.GetComponent<Actor>().Speed.y);
    }
  }
}
