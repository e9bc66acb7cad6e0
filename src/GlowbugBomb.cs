/*
 * Runs a projectile that detonates on a valid hit: it filters contacts, spawns or reuses a single
 * blast effect, applies the same kill, destroy and stun effects as the blast to the struck
 * collider, and deactivates itself. Bombs are reused by re-enabling, so OnEnable restores the
 * flight timer each time. The isGhost flag decides which ghost actors and layers the bomb passes
 * through and tints the blast.
 */
using UnityEngine;

public class GlowbugBomb : ProjectileShot {
    public Glowbug glowbug;
    public Transform spriteHolder;
    public GameObject glowBugBlastPrefab;
    public GameObject glowBugBlast;
    public float shotDuration;

    void Awake() {
        base.Awake();
        myCollider = GetComponent<Collider2D>();
        if (projectileSprite == null && GetComponent<SpriteRenderer>() != null) {
            projectileSprite = GetComponent<SpriteRenderer>();
        }
        if (spriteHolder == null) {
            spriteHolder = transform;
        }
    }

    void Start() {
        
    }

    /// <summary>
    /// Caches one blast instance per bomb: the first call instantiates it and later calls
    /// reposition and reactivate it. The bomb deactivates itself here, so detonation ends its
    /// flight.
    /// </summary>
    public void SpawnBombBlast() {
        GameObject go = glowBugBlast;
        if (go == null) {
            go = Instantiate(glowBugBlastPrefab);
            glowBugBlast = go;
        }
        go.GetComponent<GlowbugBlast>().glowbug = glowbug;
        Color color = isGhost ? glowbug.ghostColor : Color.white;
        go.GetComponent<Particle>().startingColor = color;
        // The final color keeps the start RGB with alpha 0, so the particle fades out; a ghost
        // bomb uses glowbug.ghostColor, otherwise white.
        go.GetComponent<Particle>().finalColor = new Color(color.r, color.g, color.b, 0f);
        go.transform.position = transform.position;
        go.SetActive(true);
        gameObject.SetActive(false);
    }

    void OnEnable() {
        base.OnEnable();
        // When shotDuration is unset, the first enable captures shotTimer as the duration. For
        // example, shotDuration 0 and shotTimer 2 gives shotDuration 2, and a later re-enable
        // resets a partly spent timer back to 2.
        if (shotDuration <= 0 && shotTimer > 0) {
            shotDuration = shotTimer;
        }
        shotTimer = shotDuration;
        if (spriteHolder != transform) {
            // Sets the holder's world z rotation to the negation of the bomb's, for example a bomb
            // at 30 degrees gets a sprite holder at -30 degrees.
            spriteHolder.eulerAngles = new Vector3(0f, 0f, -transform.eulerAngles.z);
        }
    }

    void OnTriggerEnter2D(Collider2D collision) {
        CollisionCheck(collision);
    }

    void OnTriggerStay2D(Collider2D collision) {
        CollisionCheck(collision);
    }

    void CollisionCheck(Collider2D collision) {
        // All checks run only when the base check with zero offset against the shotCollision mask
        // passes; each early return leaves the bomb flying.
        if (CheckColInDir(Vector2.zero, shotCollision)) {
            if (collision.gameObject == glowbug.gameObject) {
                return;
            }
            foreach (Collider2D ignoredCollider in ignoredColliders) {
                if (ignoredCollider == collision) {
                    return;
                }
            }
            if (isGhost) {
                // Ghost bombs pass through death-ground, and any bomb ignores the UI layer.
                if (collision.gameObject.layer == GameManager.instance.deathGround_layer_value) {
                    return;
                }
            }
            if (collision.gameObject.layer == GameManager.instance.ui_layer_value) {
                return;
            }
            if (collision.GetComponent<Destructibles>() == null) {
                if (collision.GetComponent<GhostActor>() != null && collision.GetComponent<GhostActor>().isGhost != isGhost) {
                    return;
                }
                if (collision.GetComponent<AntibodyShieldRange>() != null) {
                    return;
                }
            } else if (isGhost && collision.GetComponent<GhostActor>().isGhost) {
                return;
            }
            // This is a bit test of the layer against the mask: layer 8 checks bit 1<<8 = 256, and
            // the shift binds before the &.
            if ((shotCollision.value & 1 << collision.gameObject.layer) == 0) {
                return;
            }
            print("GB Bomb Hit: " + collision.gameObject.name);

            // Detonates before the effects are applied, so the blast is already active at this
            // position when the target is hit.
            SpawnBombBlast();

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
            
            gameObject.SetActive(false);
        }
    }
}
