/*
 * Spawned by a bomb when it detonates, this blast applies lethal or stunning effects to whatever
 * its trigger touches, on both first contact and every frame of overlap. It skips ghost actors on
 * the other ghost plane unless they are destructible. While enabled it subscribes to the game
 * manager's player-respawn event so that a respawn destroys the blast object.
 */
using System.Collections;
using UnityEngine;

public class GlowbugBlast : MonoBehaviour {
    public Glowbug glowbug;
    public bool isGhost;

    protected void OnEnable() {
        if (gameObject.activeSelf) {
            // The subscription waits one frame inside a coroutine, and coroutines can only start
            // on an active object, hence the activeSelf check.
            StartCoroutine(AddListener());
        }
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake("MediumImpact");
    }

    protected void OnDisable() {
        // Unsubscribes immediately rather than through the one-frame coroutine, so a disabled
        // blast is never left registered.
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
    }

    protected IEnumerator AddListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableSelf);
    }

    protected IEnumerator RemoveListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
    }

    void OnTriggerEnter2D(Collider2D collision) {
        if (!gameObject.activeSelf) {
            return;
        }
        CollisionCheck(collision);
    }

    void OnTriggerStay2D(Collider2D collision) {
        if (!gameObject.activeSelf) {
            return;
        }
        CollisionCheck(collision);
    }

    void CollisionCheck(Collider2D collision) {
        // Destructibles are always hit; other ghost actors are hit only when their isGhost matches
        // this blast's.
        if (collision.GetComponent<Destructibles>() == null && collision.GetComponent<GhostActor>() != null && collision.GetComponent<GhostActor>().isGhost != isGhost) {
            return;
        }
        // The WhaleEnemy is looked up in the parents, and it is the Player it references that
        // dies, not the whale.
        if (collision.GetComponentInParent<WhaleEnemy>() != null) {
            WhaleEnemy whaleEnemy = collision.GetComponentInParent<WhaleEnemy>();
            Player p = whaleEnemy.player;
            if (whaleEnemy.player != null) {
                p.Die();
            }
        }
        if (collision.GetComponent<RhinoEnemy>() != null) {
            collision.GetComponent<RhinoEnemy>().Die();
        }
        if (collision.GetComponent<Stage5Enemy>() != null) {
            collision.GetComponent<Stage5Enemy>().Die();
        }
        if (collision.GetComponent<Player>() != null) {
            collision.GetComponent<Player>().Die();
        }
        if (collision.GetComponent<Destructibles>() != null) {
            collision.GetComponent<Destructibles>().SetDestroyed(true);
        }
        if (collision.GetComponent<SpectreBoss>() != null) {
            collision.GetComponent<SpectreBoss>().StunBoss();
        }
    }

    /// <summary>
    /// Destroys rather than deactivates, so a bomb holding this cached instance will instantiate a
    /// fresh one next time.
    /// </summary>
    public void DisableSelf() {
        Destroy(this.gameObject);
    }
}
