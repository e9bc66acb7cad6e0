/*
 * A tree enemy's projectile that kills the players and whales it touches, then disables itself
 * with a particle effect. OnEnable restores the countdown, and both trigger enter and trigger stay
 * run CollisionCheck. That check skips the owner tree, ignored colliders, ghost mismatches, shield
 * ranges and layers outside shotCollision before it acts.
 */
using UnityEngine;

public class TreeEnemyShot : ProjectileShot
{
    public TreeEnemy treeEnemy;

    public float shotDuration = 0;

    [Header("Particles")]
    [SerializeField] private GameObject disableParticle;
    [SerializeField] private Transform disableParticleTransform;
    private void Awake()
    {
        base.Awake();
        myCollider = GetComponent<Collider2D>();

        if (projectileSprite == null && GetComponent<SpriteRenderer>() != null)
        {
            projectileSprite = GetComponent<SpriteRenderer>();
        }
    }
    void Start()
    {

    }

    private void OnEnable()
    {
        base.OnEnable();
        // On the first enable with no duration set, a positive shotTimer is copied into
        // shotDuration, so every later reuse restarts from the same value.
        if (shotDuration <= 0)
        {
            if (shotTimer > 0)
            {
                shotDuration = shotTimer;
            }
        }
        shotTimer = shotDuration;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        CollisionCheck(collision);
    }

    /// <summary>
    /// Running the same check while overlapping also catches colliders that were already touching
    /// when the shot was enabled.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        CollisionCheck(collision);
    }

    private void CollisionCheck(Collider2D collision)
    {
        if (CheckColInDir(Vector2.zero, shotCollision) && collision.tag != "Enemy")
        {
            if (collision.gameObject == treeEnemy.gameObject) return;

            foreach (var item in ignoredColliders)
            {
                if (item == collision) return;
            }

            if (collision.GetComponent<Destructibles>() == null)
            {
                if (collision.GetComponent<GhostActor>() != null && collision.GetComponent<GhostActor>().isGhost != isGhost)
                    return;

                if (collision.GetComponent<AntibodyShieldRange>() != null)
                    return;
            }
            else
            {
                // A ghost shot passes through destructibles whose GhostActor is also a ghost,
                // while a non-ghost shot never skips them here.
                if (isGhost && collision.GetComponent<GhostActor>().isGhost == true)
                    return;
            }
            // Continues only if the collider's layer bit is already in the mask: layer 8 passes
            // only when bit 256 is set.
            if ((int)shotCollision != ((int)shotCollision | (1 << collision.gameObject.layer))) return;

            // A whale hit kills its player first, if it has one, and then the whale. Checking
            // carries on, so the shot still disables afterward.
            if (collision.GetComponentInParent<WhaleEnemy>() != null)
            {
                WhaleEnemy parentWhale = collision.GetComponentInParent<WhaleEnemy>();

                Player thePlayer = parentWhale.player;

                if (parentWhale.player != null)
                {
                    thePlayer.Die();
                }

                parentWhale.Die();
            }

            if (collision.GetComponent<Player>() != null)
            {
                Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.StopShaking();
                Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake("ProjectileShake");
                GameManager.instance.FreezeFrames(freezeDuration);
                collision.GetComponent<Player>().Die();
            }
            DisableWithParticle();
        }
    }

    public void DisableWithParticle()
    {
        // Ghost shots tint the particle with the tree's ghostColor, and other shots use white.
        base.DisableWithParticle(disableParticle, disableParticleTransform, isEmittingParticle, isGhost == true ? treeEnemy.ghostColor : Color.white);
    }
}

[System.Serializable]
class TreeShotPattern
{
    public int[] projectileOriginArray;
}
