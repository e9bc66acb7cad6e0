using UnityEngine;

/// <summary>
/// A place the player respawns at once they have touched it.
/// </summary>
public class Checkpoint : MonoBehaviour
{
    public void SetSpawnPos()
    {
        GameManager.instance.SpawnPosVec2 = transform.position;
    }

    // Called by CheckpointReviveTrigger for every collider; only the player sets the spawn point.
    public void TriggerEnter(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            SetSpawnPos();
        }
    }

    public void TriggerStay(Collider2D collision)
    {
        TriggerEnter(collision);
    }
}
