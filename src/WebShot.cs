/*
 * Web projectile fired by a spider, checked on both enter and stay. A hit on a non-"Enemy"
 * collider inside its layer mask webs the player and calls Mount(null) on any whale, and then the
 * shot disables itself with a particle effect.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class WebShot : ProjectileShot
{
  public SpiderEnemy spiderEnemy;
  public float shotDuration;

  [Header("Particles")]
  [SerializeField] private GameObject disableParticle;
  [SerializeField] private Transform disableParticleTransform;

  private void Awake()
  {
    base.Awake();

    myCollider = GetComponent<Collider2D>();

    if (projectileSprite == null && GetComponent<SpriteRenderer>() != null)
      projectileSprite = GetComponent<SpriteRenderer>();
  }

  private void Start()
  {

  }

  private void OnEnable()
  {
    base.OnEnable();

    // On the first enable with no shotDuration set, the inspector's shotTimer is copied, so every
    // later enable restarts the same lifetime.
    if (shotDuration <= 0f && shotTimer > 0f)
      shotDuration = shotTimer;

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
    if (CheckColInDir(Vector2.zero, shotCollision) && (collision.tag != "Enemy"))
    {
      // The firing spider and any collider in ignoredColliders never stop the shot.
      if (collision.gameObject == spiderEnemy.gameObject)
        return;

      foreach (Collider2D col in ignoredColliders)
      {
        if (col == collision)
          return;
      }
      if (collision.GetComponent<Destructibles>() == null)
      {
        // Ghost-state filtering: non-destructible ghost actors must match the shot's ghost state,
        // shield ranges are skipped, and a ghost shot passes through ghost destructibles.
        if (collision.GetComponent<GhostActor>() != null)
        {
          if (collision.GetComponent<GhostActor>().isGhost != isGhost)
            return;
        }

        if (collision.GetComponent<AntibodyShieldRange>() != null)
          return;
      }
      else
      {
        if (isGhost && collision.GetComponent<GhostActor>().isGhost)
          return;
      }

      // Layer mask test: OR-ing in the collider's layer bit leaves the mask unchanged only if the
      // bit was already set. Example: with mask 0b0100, layer 2 passes, while layer 3 gives 0b1100
      // and returns.
      if ((int)shotCollision != ((int)shotCollision | (1 << collision.gameObject.layer)))
        return;

      print("WebShot Collision: " + collision.name);

      // WhaleEnemy check
      if (collision.GetComponentInParent<WhaleEnemy>() != null)
      {
        WhaleEnemy whale = collision.GetComponentInParent<WhaleEnemy>();

        Player player = whale.player;
        if (whale.player != null)
          player.Webbed();

        whale.Mount(null);
      }

      // Player check
      Player thePlayer = null;

      thePlayer = collision.GetComponent<Player>();

      if (thePlayer != null)
      {
        if (thePlayer.isDead)
          return;

        ProCamera2DShake.Instance.StopShaking();
        // A player hit stops camera shake, freezes frames for freezeDuration and resets the webbed
        // hang time before webbing.
        GameManager.instance.FreezeFrames(freezeDuration);

        thePlayer.ResetWebbedHangTime();
        thePlayer.Webbed();
      }


      // The disable particle is tinted with the spider's ghost color for ghost shots, otherwise
      // white.
      DisableWithParticle(disableParticle, disableParticleTransform, isEmittingParticle, isGhost ? spiderEnemy.ghostColor : Color.white);
      ProCamera2DShake.Instance.Shake("LowImpact");
    }
  }
}
