/*
 * Coordinates a group of CrumblingFloor objects. Each frame it rebuilds the list of distinct
 * colliders that the floors detect in four directions, and stores that count as actor_count. It
 * then checks whether the whole group may reset: AddResetCount raises a counter, and once that
 * counter reaches the number of registered floors and every floor reports ready, all floors are
 * re-initialised together. A player-respawn listener, added one frame after enabling, clears both
 * counters and the collider list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class CrumblingFloorManager : MonoBehaviour
{
    public List<CrumblingFloor> crumblingFloorsList;
    /// <summary>
    /// Raised only by AddCrumblingFloor. The reset check loops over the first this-many entries of
    /// crumblingFloorsList rather than over the list's Count.
    /// </summary>
    public int crumblingFloorsCount;
    [SerializeField] public List<Collider2D> colliderList;
    /// <summary>
    /// Number of distinct colliders recorded at the last SetActorToCollider call. CrumbleCheck
    /// compares the current list against it.
    /// </summary>
    [SerializeField] public int actor_count = 0;
    [SerializeField] private int reset_count = 0;

    protected void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            // StartCoroutine cannot run on an inactive GameObject, so the listener is only
            // scheduled when the object itself is active.
            StartCoroutine(AddListener());
        }
    }

    protected void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);

        // Unsubscribing first and then resetting means a re-enabled manager starts with zero
        // counters and an empty collider list.
        ResetProperties();

    }
    protected IEnumerator AddListener()
    {
        // Yielding null resumes on the next frame, so the subscription happens after the current
        // frame's enable and awake calls.
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetProperties);
    }

    protected IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);

    }

    private void Update() {
        UpdateList();
        CrumblingFloorResetCheck();
    }

    public void ResetProperties()
    {
        reset_count = 0;
        actor_count = 0;
        colliderList.Clear();
    }

    public void AddResetCount()
    {
        reset_count++;
    }

    public void CrumblingFloorResetCheck()
    {
        // With 3 registered floors, nothing happens until AddResetCount has run at least 3 times.
        // Any floor whose CheckCrumbleReset returns false ends the check early and leaves
        // reset_count as it is, so the check is retried next frame.
        if(reset_count >= crumblingFloorsCount)
        {
            for (int i = 0; i < crumblingFloorsCount; i++)
            {
                if (!crumblingFloorsList[i].CheckCrumbleReset())
                    return;
            }

            for (int i = 0; i < crumblingFloorsCount; i++)
            {
                crumblingFloorsList[i].Init();
            }

            // Clearing the counter after Init means each reset needs a fresh round of
            // AddResetCount calls.
            reset_count = 0;
        }
    }

    public void AddCrumblingFloor(CrumblingFloor crumblingFloor)
    {
        crumblingFloorsList.Add(crumblingFloor);
        crumblingFloorsCount++;
    }

    /// <summary>
    /// Returns false for empty input. If nothing is stored yet, it copies every incoming collider
    /// and returns true. Otherwise a GameObject match between any incoming and stored entry
    /// discards all pending additions and returns false.
    /// </summary>
    public bool UpdateColliderList(List<Collider2D> colliders)
    {
        if (colliders.Count == 0)
            return false;

        if (colliderList.Count == 0)
        {
            for (int i = 0; i < colliders.Count; i++)
            {
                colliderList.Add(colliders[i]);
            }

            return true;
        }

        List<Collider2D> newColliders = new List<Collider2D>();
        bool isSame = false;
        for (int i = 0; i < colliders.Count; i++)
        {
            for (int j = 0; j < colliderList.Count; j++)
            {
                isSame = colliders[i].gameObject == colliderList[j].gameObject;

                if (!isSame)
                {
                    print("colliders[i]: " + colliders[i].gameObject.name);
                    print("colliderList[j]: " + colliderList[j].gameObject.name);
                    newColliders.Add(colliders[i]);
                }
                else
                    break;
            }

            if (isSame)
            {
                print("Cleared");
                newColliders.Clear();
                break;
            }
        }

        if (newColliders.Count == 0)
            return false;

        //testing
        for (int i = 0; i < colliders.Count; i++)
        {
            print("colliders[" + i + "] " + colliders[i].gameObject.name);
        }
        for (int i = 0; i < colliderList.Count; i++)
        {
            print("colliderList[" + i + "] " + colliderList[i].gameObject.name);
        }

        colliderList.AddRange(newColliders);
        return true;
    }
    public bool CrumbleCheck()
    {
        // Returns true only when more distinct colliders are present than last recorded. It then
        // records the new count, so the same increase is reported once.
        if (colliderList.Count > actor_count)
        {
            SetActorToCollider();
            return true;
        }
        return false;
    }

    public void SetActorToCollider()
    {
        actor_count = colliderList.Count;
    }

    public void UpdateList()
    {
        // Rebuilt from scratch each frame from the CheckColsInDirAll results of every floor in all
        // four directions.
        colliderList.Clear();
        for (int i = 0; i < crumblingFloorsList.Count; i++)
        {
            colliderList.AddRange(crumblingFloorsList[i].CheckColsInDirAll(Vector2.up));
            colliderList.AddRange(crumblingFloorsList[i].CheckColsInDirAll(Vector2.down));
            colliderList.AddRange(crumblingFloorsList[i].CheckColsInDirAll(Vector2.left));
            colliderList.AddRange(crumblingFloorsList[i].CheckColsInDirAll(Vector2.right));
        }

        // Distinct collapses a collider that is found by several floors or directions into one
        // entry, so a body touching two floors counts once.
        colliderList = colliderList.Distinct().ToList();
        SetActorToCollider();
    }
}
