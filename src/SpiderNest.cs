/*
 * A trap that seizes actors entering its trigger: non-player actors are flagged as grabbed, and
 * any IKillable dies after timeUntilKilled seconds, while every actor inside has its speed zeroed
 * each physics step. Spider enemies and ghost actors are ignored, and pending kills are dropped
 * once the spider enemy is inactive.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class SpiderNest : MonoBehaviour
{
  [SerializeField] private SpiderEnemy spiderEnemy;
  [SerializeField] private float timeUntilKilled;

  private void Update()
  {
    // StopAllCoroutines cancels every scheduled DelayKill, not only the latest one.
    if (!spiderEnemy.gameObject.activeSelf)
      StopAllCoroutines();
  }

  private void OnTriggerEnter2D(Collider2D collision)
  {
    if (collision.GetComponent<SpiderEnemy>() != null)
      return;

    if (collision.GetComponent<IKillable>() != null)
    {
      if (collision.GetComponent<Actor>().isGhost)
        return;

      if (collision.GetComponent<Player>() == null)
      {
        collision.GetComponent<Actor>().isGrabbed = true;
      }
      // Each entry starts its own delayed kill, so leaving and re-entering schedules another.
      StartCoroutine(DelayKill(collision.GetComponent<IKillable>()));

    }
  }

  private void OnTriggerStay2D(Collider2D collision)
  {
    if (collision.GetComponent<SpiderEnemy>() != null)
      return;

    if (collision.GetComponent<Actor>() != null)
    {
      if (collision.GetComponent<Actor>().isGhost)
        return;

      collision.GetComponent<Actor>().Speed = Vector2.zero;
    }
  }

  private IEnumerator DelayKill(IKillable killable)
  {
    yield return new WaitForSeconds(timeUntilKilled);
    killable.Die();
  }
}
