/*
 * Gust projectile tied to a dart bird. When a collider enters and CheckColInDir finds
 * shotCollision in place, it forces actors to fall at least at gustSpeed and reflects other
 * projectiles onto the enemy-ignore layer. It first filters out the bird itself, ignored
 * colliders, immobile actors and ghost mismatches; a collider on ground_layer then ends the shot
 * with a tinted particle.
 */
using UnityEngine;

public class GustShot : ProjectileShot
{
    public DartBird dartBird;

    private Actor actor;
    private ProjectileShot projectileShot;

    public float shotDuration;
    public float gustSpeed;

    [SerializeField] private LayerMask ground_layer;

    [HeaderAttribute("Particles")]
    [SerializeField] private GameObject disableParticle;
    [SerializeField] private Transform disableParticleTransform;

    private void Awake()
    {
        myCollider = GetComponent<Collider2D>();

        if(projectileSprite == null)
            if(GetComponent<SpriteRenderer>() != null)
                projectileSprite = GetComponent<SpriteRenderer>();
    }

    private void OnEnable()
    {
        base.OnEnable();

        // A non-positive shotDuration is filled once from the serialized shotTimer, so every later
        // enable resets the timer to that value.
        if(shotDuration <= 0 && shotTimer > 0)
        {
            shotDuration = shotTimer;
        }
        shotTimer = shotDuration;

        if(isGhost)
        {
            ground_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
        }
        else
        {
            ground_layer |= 1 << GameManager.instance.deathGround_layer_value;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(!gameObject.activeSelf || GameManager.instance.isTimeFrozen) return;
        
        if(CheckColInDir(Vector2.zero, shotCollision))
        {
            if(collision.gameObject == this.gameObject) return;

            actor = collision.GetComponent<Actor>();
            if(actor != null)
            {
                if(collision.gameObject == dartBird.gameObject) return;

                foreach(Collider2D ignoredCol in ignoredColliders)
                {
                    if(ignoredCol == collision) return;
                }

                if(actor.isImmobile) return;

                if(collision.GetComponent<Destructibles>() == null)
                {
                    if(collision.GetComponent<GhostActor>() != null)
                        if(collision.GetComponent<GhostActor>().isGhost != this.isGhost) return;
                }
                else
                {
                    // For destructibles, only a ghost shot meeting a ghost destructible is
                    // skipped; a non-ghost shot hits both kinds.
                    if(isGhost && collision.GetComponent<GhostActor>().isGhost) return;
                }

                // Only raises downward speed. With gustSpeed 200, Speed.y -300 is left alone but
                // -50 becomes -200; a pushed player also loses its variable jump time.
                if(actor.Speed.y > -Mathf.Abs(gustSpeed))
                {
                    if(collision.GetComponent<Player>() != null) collision.GetComponent<Player>().varJumpTimer = 0;

                    actor.Speed.y = -Mathf.Abs(gustSpeed);
                }
            }
            else
            {
                projectileShot = collision.GetComponent<ProjectileShot>();
                if(projectileShot != null)
                {
                    if(projectileShot.GetComponent<AgeShot>() != null) return;
                    projectileShot.YoungReflectProjectile(null, true);
                    projectileShot.gameObject.layer = GameManager.instance.enemyIgnoreDefaults_layer_value;
                    return;
                }
            }

            // OR-ing the collider's layer bit into ground_layer changes the mask only when that
            // layer is absent, so colliders on other layers return here without ending the shot.
            if( (ground_layer | (1 << collision.gameObject.layer)) != ground_layer ) return;
            DisableWithParticle(disableParticle, disableParticleTransform, false, dartBird.isGhost == true ? dartBird.ghostColor : Color.white);
        }
    }
}
