/*
 * Gives the point to aim at for an object, choosing from centerPoints by the current stage of an
 * attached ager. A five-stage ager is checked first, then a two-stage one, and without either the
 * first point is used. When ignoreControllerSnapWhenPlayerInside is set, it writes itself into the
 * player's age shooter while the player stays in its trigger and clears that reference on exit.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CenterPointHandler : MonoBehaviour, ICenterPoint
{
    public bool ignoreControllerSnapWhenPlayerInside = false;

    #region Ager Reference
    [SerializeField]
    TwoStageAger twoStageAger = null;
    [SerializeField]
    FiveStageAger fiveStageAger = null;
    #endregion

    [SerializeField]
    Transform[] centerPoints;

    /// <summary>
    /// Ensures centerPoints has at least one entry, falling back to this transform, so
    /// GetCenterPoint can read index 0.
    /// </summary>
    void Awake()
    {
        if (centerPoints == null)
        {
            centerPoints = new Transform[1];
            centerPoints[0] = transform;
        }
        else if (centerPoints.Length == 0)
        {
            centerPoints = new Transform[1];
            centerPoints[0] = transform;
        }
    }

    public Transform GetCenterPoint()
    {
        if(fiveStageAger != null)
        {
            // The stage value is the index: with three points, stage 2 returns centerPoints[2],
            // and stage 4 falls back to centerPoints[0].
            if (centerPoints.Length > (int)fiveStageAger.ageStage)
            {
                return centerPoints[(int)fiveStageAger.ageStage];
            }
            return centerPoints[0];
        }
        else
        {
            if (twoStageAger != null)
            {
                // Two-stage values are offset by one: stage 1 maps to index 0 and stage 2 to index
                // 1; a stage past the array end falls back to index 0.
                if (centerPoints.Length > (int)twoStageAger.ageStage - 1)
                {
                    return centerPoints[(int)twoStageAger.ageStage - 1];
                }
                return centerPoints[0];
            }
            return centerPoints[0];
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if(ignoreControllerSnapWhenPlayerInside)
        {
            if (collision.gameObject == GameManager.instance.player.gameObject)
            {
                GameManager.instance.player.playerAgeShooter.ignoreCenterPointHandler = this;
            }
        }
    }

    /// <summary>
    /// Pairs with OnTriggerStay2D, which reassigns the reference on every physics step while the
    /// player remains inside.
    /// </summary>
    void OnTriggerExit2D(Collider2D collision)
    {
        if(!gameObject.activeSelf)
        {
            return;
        }

        if (ignoreControllerSnapWhenPlayerInside)
        {
            if (collision.gameObject == GameManager.instance.player.gameObject)
            {
                GameManager.instance.player.playerAgeShooter.ignoreCenterPointHandler = null;
            }
        }
    }
}
