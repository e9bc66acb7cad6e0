/*
 * While the player stays inside, points the boss's spawn position at this trigger's assigned
 * transform, so later spawns use it.
 */
using UnityEngine;

public class VestigeBossPlayerSpawnTrigger : MonoBehaviour {

    [SerializeField] private Transform newBossSpawnPosition;
    [SerializeField] private VestigeBoss vestigeBoss;

    void OnTriggerStay2D(Collider2D collision) {
        if (collision.GetComponent<Player>() != null) {
            vestigeBoss.bossSpawnPosition = newBossSpawnPosition;
        }
    }
}
