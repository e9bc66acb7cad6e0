/*
 * When disabled, sets its linked EnemySpawner's isSpawning flag, or logs a warning if none is
 * linked.
 */
using UnityEngine;

public class SpawnProperties : MonoBehaviour
{
    public EnemySpawner spawner;

    void OnDisable()
    {
        if (spawner != null)
        {
            spawner.isSpawning = true;
        }
        else
        {
            Debug.LogWarning(gameObject.name + " has No Spawner");
        }
    }
}
