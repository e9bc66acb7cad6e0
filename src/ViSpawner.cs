/*
 * Keeps vi at spawnPos. On enable it activates vi, from the field or else from GameManager, and
 * moves it there if it was inactive. On player respawn it moves GameManager's vi back. When
 * GameManager's vi first enters the trigger it is halted: Normal state, zero horizontal speed and
 * launch flag cleared. ResetPos and the trigger check always use GameManager.instance.vi, even
 * when the vi field is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ViSpawner : MonoBehaviour
{
    [SerializeField]
    private Transform spawnPos;

    [SerializeField]
    private Player vi;

    [SerializeField]
    private bool isActivated;

    private void Awake()
    {
        // With no spawn point assigned, this object's own position is used.
        if (spawnPos == null)
        {
            spawnPos = transform;
        }
    }

    protected void OnEnable()
    {
        if (gameObject.activeSelf)
            StartCoroutine(AddListener());

        if (vi != null)
        {
            // An already active vi keeps its current position; only an inactive one is moved to
            // the spawn point.
            if (!vi.gameObject.activeSelf)
            {
                vi.gameObject.SetActive(true);
                vi.transform.position = spawnPos.position;
            }
        }
        else
        {
            if (GameManager.instance.vi != null && !GameManager.instance.vi.gameObject.activeSelf)
            {
                GameManager.instance.vi.gameObject.SetActive(true);
                GameManager.instance.vi.transform.position = spawnPos.position;
            }
        }
    }

    protected void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetPos);
    }

    protected IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetPos);
    }

    protected IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetPos);
    }

    private void ResetPos()
    {
        GameManager.instance.vi.transform.position = spawnPos.position;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        // Nothing in this class clears isActivated, so only the first arrival halts vi.
        if (isActivated)
        {
            return;
        }

        if (collision.gameObject == GameManager.instance.vi.gameObject)
        {
            isActivated = true;
            GameManager.instance.vi.fsm.ChangeState(Player.States.Normal);
            GameManager.instance.vi.Speed.x = 0;
            GameManager.instance.vi.isViLaunched = false;
        }
    }
}
