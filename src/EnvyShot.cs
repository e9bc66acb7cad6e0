/*
 * A projectile fired for the boss that kills the player, or a whale together with its rider, on
 * contact and then disables itself with a particle effect. Enter and stay events run the same
 * check, so a target already overlapping is still hit, and OnEnable fixes the shot's lifetime on
 * each activation.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class EnvyShot : ProjectileShot
{
    public SpectreBoss spectreBoss;
    public float shotDuration;


    [Header("Particles")]
    [SerializeField] GameObject disableParticle;
    [SerializeField] Transform disableParticleTransform;

    new void OnEnable()
    {
        base.OnEnable();

        //remember original shotTimer
        if (shotDuration <= 0 && shotTimer > 0)
            shotDuration = shotTimer;

        // The first enable with no shotDuration stores the current shotTimer, and every later
        // enable restores it. Example: a timer of 3 makes shotDuration 3, and if the timer is set
        // to 10 while active, the next enable resets it to 3.
        shotTimer = shotDuration;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        CollisionCheck(collision);
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        CollisionCheck(collision);
    }

    private void CollisionCheck(Collider2D collision)
    {
        if (CheckColInDir(Vector2.zero, shotCollision))
        {
            //if shot collides with anything but an enemy
            if (collision.tag != "Enemy")
            {
                // Boss can't collide his own shot
                if (collision.gameObject == spectreBoss.gameObject) return;

                foreach (Collider2D ignoredCol in ignoredColliders)
                {
                    if (ignoredCol == collision) return;
                }

                // A ghost shot only hits ghost actors; colliders without a GhostActor are not
                // filtered here.
                GhostActor ghostActor = collision.GetComponent<GhostActor>();
                if (isGhost && ghostActor != null && !ghostActor.isGhost) return;

                // The collider's layer bit must be set in shotCollision: layer 8 gives 1 << 8 =
                // 256, so the mask ANDed with 256 must equal 256.
                if ((shotCollision & (1 << collision.gameObject.layer)) != (1 << collision.gameObject.layer)) return;


                if (collision.GetComponentInParent<WhaleEnemy>() != null)
                {
                    WhaleEnemy whaleEnemy = collision.GetComponentInParent<WhaleEnemy>();
                    Player player = whaleEnemy.player;
                    if (whaleEnemy.player != null)
                    {
                        player.Die();
                    }
                    whaleEnemy.Die();
                }

                // The isDead check keeps the stay event from repeating the shake, freeze and death
                // on a player already killed.
                if (collision.GetComponent<Player>() != null && !collision.GetComponent<Player>().isDead)
                {
                    ProCamera2DShake.Instance.StopShaking();
                    ProCamera2DShake.Instance.Shake("ProjectileShake");
                    GameManager.instance.FreezeFrames(freezeDuration);
                    collision.GetComponent<Player>().Die();
                }

                // Any collider that passes the filters above disables the shot, not only the
                // player or a whale.
                DisableWithParticle(disableParticle, disableParticleTransform, isEmittingParticle);
            }
        }
    }
}
