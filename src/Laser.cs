/*
 * Draws a 2D laser beam with a LineRenderer: every physics step it casts a ray from the origin
 * along the object's right axis, scaled by its x scale, and ends the beam at the first hit that is
 * not an EnemyMovingPlatform. When that point moves farther away, a coroutine grows the beam
 * toward it; when it moves closer, the beam snaps to it. Hits on the player, projectiles, some
 * enemies and EMP bombs kill or disable them, while reflectors, shields and destructible platforms
 * only stop the beam. An EMP disable hides the laser for empDisableCD seconds until ResetLaser
 * restores it. ResetLaser also runs on enable and on player respawn, and the idle sound pauses
 * while time is frozen.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine.Events;

public class Laser : MonoBehaviour
{
  [SerializeField] private bool debug;
  [SerializeField] private Animator animator;
  [SerializeField] private LineRenderer laserLR;
  [SerializeField] private GameObject laserParticle;
  /// <summary>
  /// Freeze state seen on the last Update, so the idle sound is paused or unpaused once per change
  /// of state rather than every frame.
  /// </summary>
  [SerializeField] private bool wasTimeFrozen;
  /// <summary>
  /// Reusable ray-hit buffer, given three slots in Awake, so at most the three nearest hits are
  /// ever considered.
  /// </summary>
  [SerializeField] private RaycastHit2D[] raycastTargets;
  [SerializeField] private Collider2D raycastTarget;

  /// <summary>
  /// A visual copy mirrors its parent's LineRenderer visibility and skips the animator, the EMP
  /// countdown and all kill checks.
  /// </summary>
  [SerializeField] private bool isVisual;
  [SerializeField] private Transform laserOrigin;
  [SerializeField] private LayerMask laser_layer;
  [SerializeField] private Laser targetReflector;
  /// <summary>
  /// UpdateLaser draws and updates the beam only when this flag or isOriginalLaser is set;
  /// otherwise it hides the LineRenderer.
  /// </summary>
  [SerializeField] private bool isReflectingLaser;
  [SerializeField] private bool isOriginalLaser;
  /// <summary>
  /// While the pair's isCutout is set, this laser copies the x and z of the pair's end point
  /// instead of handling its own hit.
  /// </summary>
  public Laser laserPair;

  /// <summary>
  /// Set when the growing coroutine reaches its target. Cleared when a hit is handled while not
  /// growing, or when the ray hits nothing.
  /// </summary>
  [SerializeField] private bool isCutout;
  [SerializeField] private bool isPairCutout;

  [SerializeField] private bool isEmpDisabled;
  [SerializeField] private float empDisableCD;
  /// <summary>
  /// Counts down from empDisableCD in UpdateLaser, only while time is not frozen. ResetLaser runs
  /// when it reaches zero.
  /// </summary>
  [SerializeField] private float empDisable_timer;
  /// <summary>
  /// World point of the last accepted hit. A new hit point differing from it starts a grow or a
  /// snap. DisableLaser zeroes it.
  /// </summary>
  [SerializeField] private Vector2 previousLocation;
  /// <summary>
  /// True while the grow coroutine runs. It defers kill checks, platform marking and the clearing
  /// of isCutout until the coroutine finishes.
  /// </summary>
  [SerializeField] private bool isLaserUpdating;
  /// <summary>
  /// Handle to the running grow coroutine, so a new target can stop the old one before starting
  /// again.
  /// </summary>
  [SerializeField]System.Collections.IEnumerator updateLaserIEnum;

  [Header("Sound Properties")]
  [EventRef]
  public string laserIdleEventPath;
  [SerializeField] private FMOD.Studio.EventInstance laserIdleSound;
  FMOD.Studio.PLAYBACK_STATE playbackState;

  /// <summary>
  /// Beam length used when the ray hits nothing, and for the debug ray.
  /// </summary>
  [SerializeField] private float laserDistance = 300;

  [Header("Laser Length Update")]
  [SerializeField] private bool isFullLengthOnStart = true;
  /// <summary>
  /// Growth rate in the LineRenderer's local x units per second, as used by UpdateLaserCoroutine.
  /// </summary>
  [SerializeField] private float laserUpdateSpeed = 100;

  private void Awake()
  {
    if (laserOrigin == null)
      laserOrigin = transform;

    // One sound instance lives for the component's whole life and is stopped and released in
    // OnDestroy.
    laserIdleSound = RuntimeManager.CreateInstance(laserIdleEventPath);

    laserLR = GetComponent<LineRenderer>();

    raycastTargets = new RaycastHit2D[3];
  }

  private void OnEnable()
  {
    // The subscription happens a frame later through AddListener, while ResetLaser below runs at
    // once.
    if (gameObject.activeSelf)
      StartCoroutine(AddListener());
    
    ResetLaser();
  }

  private void OnDisable()
  {
    GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetLaser);
  }

  private IEnumerator AddListener()
  {
    yield return null;
    GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetLaser);
  }

  private IEnumerator RemoveListener()
  {
    yield return null;
    GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetLaser);
  }

  private void Start()
  {

  }

  private void Update()
  {
    // Needs the parent to carry a LineRenderer, and follows its enabled state every frame.
    if (isVisual)
      laserLR.enabled = transform.parent.GetComponent<LineRenderer>().enabled;

    if (!GameManager.instance.isTimeFrozen)
    {
      if (wasTimeFrozen)
      {
        wasTimeFrozen = false;
        bool paused;
        laserIdleSound.getPaused(out paused);
        if (paused)
          laserIdleSound.setPaused(false);
      }
    }
    else
    {
      if (!wasTimeFrozen)
      {
        wasTimeFrozen = true;
        laserIdleSound.setPaused(true);
      }
    }
  }

  private void FixedUpdate()
  {
    // The beam runs on the physics step. Inside FixedUpdate, Time.deltaTime gives the fixed step,
    // which the EMP countdown uses.
    UpdateLaser();
  }

  /// <summary>
  /// Does nothing while already disabled. Otherwise it collapses the end point onto the origin and
  /// fades out the idle sound; UpdateLaser hides the line and later calls ResetLaser.
  /// </summary>
  public void DisableLaser()
  {
    if (isEmpDisabled)
      return;

    isEmpDisabled = true;
    ProCamera2DShake.Instance.Shake("HighImpact");

    if (!isVisual)
      animator.Play("Shortcircuit");

    laserParticle.SetActive(false);
    previousLocation = Vector2.zero;
    laserLR.SetPosition(1, Vector2.zero);

    laserIdleSound.stop(STOP_MODE.ALLOWFADEOUT);
  }

  private void OnDestroy()
  {
    laserIdleSound.stop(STOP_MODE.IMMEDIATE);
    laserIdleSound.release();
  }

  /// <summary>
  /// Restarts the idle sound only if it has stopped, so repeated resets do not stack playback.
  /// </summary>
  private void ResetLaser()
  {
      isEmpDisabled = false;
      laserParticle.SetActive(true);
      empDisable_timer = empDisableCD;

      if (!isVisual)
        animator.Play("Idle");

      laserIdleSound.getPlaybackState(out playbackState);

      if (playbackState == PLAYBACK_STATE.STOPPED)
      {
        RuntimeManager.AttachInstanceToGameObject(laserIdleSound, transform, GetComponent<Rigidbody2D>());
        laserIdleSound.start();
      }

      if (isFullLengthOnStart)
      {
        // Same nearest-first cast as UpdateLaser. Example: hits [platform, wall] give isntPlatform
        // = 1, so the beam ends on the wall. If every hit is a platform, isntPlatform stays 0 and
        // the nearest platform is used.
        int raycastCount = Physics2D.RaycastNonAlloc(laserOrigin.transform.position, transform.right * transform.localScale.x, raycastTargets, Mathf.Infinity, laser_layer);

        int isntPlatform = 0;
        if (raycastCount > 0)
        {
          for (int i = 0; i < raycastCount; i++)
          {
            if (raycastTargets[i].collider.GetComponent<EnemyMovingPlatform>() == null)
            {
              raycastTarget = raycastTargets[i].collider;
              isntPlatform = i;
              break;
            }
          }

          previousLocation = raycastTargets[isntPlatform].point;
          laserLR.SetPosition(1, laserLR.transform.InverseTransformPoint(raycastTargets[isntPlatform].point));

          // The hit particle sits at the beam end, converted back from line-local to world space.
          laserParticle.transform.position = laserLR.transform.TransformPoint(laserLR.GetPosition(1));
          laserParticle.GetComponentInChildren<Animator>().Play("Hit");
        }

      }
      else
      {
        laserLR.SetPosition(0, Vector2.zero);
        laserLR.SetPosition(1, Vector2.zero);
      }
  }

  private void UpdateLaser()
  {
    // This branch applies only to a non-visual laser disabled by EMP. It keeps the line hidden and
    // returns before any raycast.
    if(isEmpDisabled && !isVisual)
    {
      if(laserLR.enabled)
        laserLR.enabled = false;

      if (!GameManager.instance.isTimeFrozen)
      {
        if (empDisable_timer > 0f)
          empDisable_timer -= Time.deltaTime;
        else
          ResetLaser();
      }

      return;
    }

    if (isReflectingLaser || isOriginalLaser)
    {
      if(!laserLR.enabled)
        laserLR.enabled = true;

      Debug.DrawRay(laserOrigin.transform.position, transform.right * transform.localScale.x * laserDistance, Color.red);

      // Update Origin
      laserLR.SetPosition(0, laserOrigin.GetComponent<LineRenderer>().transform.InverseTransformPoint(laserOrigin.transform.position));

      // Update End Point
      int raycastCount = Physics2D.RaycastNonAlloc(laserOrigin.transform.position, transform.right * transform.localScale.x, raycastTargets, Mathf.Infinity, laser_layer);

      int isntPlatform = 0;
      if (raycastCount > 0)
      {
        for (int i = 0; i < raycastCount; i++)
        {
          if (raycastTargets[i].collider.GetComponent<EnemyMovingPlatform>() == null)
          {
            raycastTarget = raycastTargets[i].collider;
            isntPlatform = i;
            break;
          }
        }
      }

      // A default RaycastHit2D has a null collider, which routes control to the no-hit branch
      // below.
      RaycastHit2D hit = raycastCount > 0 ? raycastTargets[isntPlatform] : new RaycastHit2D();

      // A cut-out pair takes precedence: this laser keeps its own y, copies the pair's end x and
      // z, and skips all hit handling.
      if(laserPair != null && laserPair.isCutout)
      {
        isPairCutout = true;
        laserLR.SetPosition(1, new Vector3(laserPair.laserLR.GetPosition(1).x, laserLR.GetPosition(1).y, laserPair.laserLR.GetPosition(1).z));
        return;
      }

      if (hit.collider != null)
      {
        if (!GameManager.instance.isTimeFrozen)
        {
          // Reflectors, shields and destructible platforms end the beam without a kill check.
          // While time is frozen, they fall through to the general branch instead.
          if (hit.collider.GetComponent<Reflector>() != null || hit.collider.GetComponent<AntibodyShieldThrow>() != null || hit.collider.GetComponent<LaserDestructiblePlatform>() != null)
          {
            if (previousLocation != hit.point)
            {
              // Lerp it

              if (Vector2.Distance(laserLR.GetPosition(0), laserLR.GetPosition(1)) < Vector2.Distance(laserLR.GetPosition(0), laserLR.transform.InverseTransformPoint(hit.point)))
              {
                isLaserUpdating = true;
                previousLocation = hit.point;


                if (updateLaserIEnum != null)
                  StopCoroutine(updateLaserIEnum);

                // Growth starts from the current end, converted to world space.
                updateLaserIEnum = UpdateLaserCoroutine(laserLR, hit, laserLR.transform.TransformPoint(laserLR.GetPosition(1)), laserUpdateSpeed);
                StartCoroutine(updateLaserIEnum);
              }
              else
              {
                if (isLaserUpdating)
                {
                  if (updateLaserIEnum != null)
                    StopCoroutine(updateLaserIEnum);

                  isLaserUpdating = false;
                }
                    


                previousLocation = hit.point;
                laserLR.SetPosition(1, laserLR.transform.InverseTransformPoint(hit.point));

                laserParticle.transform.position = laserLR.transform.TransformPoint(laserLR.GetPosition(1));
                laserParticle.GetComponentInChildren<Animator>().Play("Hit");
              }
              
              
            }

            // Platform Check
            if (hit.collider.GetComponent<LaserDestructiblePlatform>() != null)
            {
              // While growing, marking is left to the coroutine, which marks the platform when it
              // arrives.
              if (!isLaserUpdating)
                hit.collider.GetComponent<LaserDestructiblePlatform>().isHitByLaser = true;
                return;
            }
            
            return;
          }
        }

        if(!isLaserUpdating)
          isCutout = false;

        // Kill Check
        if (!isVisual && !isLaserUpdating)
        { 
          if (hit.collider.GetComponent<Player>() != null)
          {
            hit.collider.GetComponent<Player>().Die();
            return;
          }

          if (hit.collider.GetComponent<ProjectileShot>() != null)
          {
            hit.collider.GetComponent<ProjectileShot>().gameObject.SetActive(false);
            return;
          }

          if (hit.collider.GetComponent<ProjectileShotTip>() != null)
          {
            hit.collider.GetComponent<ProjectileShotTip>().projectileShot.gameObject.SetActive(false);
            return;
          }

          if (hit.collider.GetComponent<Stage5Enemy>() != null)
          {
            hit.collider.GetComponent<Stage5Enemy>().Die();
            return;
          }

          if (hit.collider.GetComponent<RhinoEnemy>() != null)
          {
            hit.collider.GetComponent<RhinoEnemy>().Die();
            return;
          }

          if (hit.collider.GetComponent<EMPBomb>() != null)
          {
            hit.collider.GetComponent<EMPBomb>().EmpBlast();
            return;
          }
      
          if (hit.collider.GetComponent<SpiderScorpionGrab>() != null)
          {
            hit.collider.GetComponent<SpiderScorpionGrab>().spiderEnemy.Die();
            return;
          }

          if (hit.collider.GetComponent<LaserDestructiblePlatform>() != null)
          {
            hit.collider.GetComponent<LaserDestructiblePlatform>().isHitByLaser = true;
            return;
          }
        }

        // Normal Update
        if (!GameManager.instance.isTimeFrozen)
        {
          if (previousLocation != hit.point)
          {
            
            // Lerp it
            if (Vector2.Distance(laserLR.GetPosition(0), laserLR.GetPosition(1)) < Vector2.Distance(laserLR.GetPosition(0), laserLR.transform.InverseTransformPoint(hit.point)))
            {
              isLaserUpdating = true;
              previousLocation = hit.point;


              if (updateLaserIEnum != null)
                StopCoroutine(updateLaserIEnum);

              updateLaserIEnum = UpdateLaserCoroutine(laserLR, hit, laserLR.transform.TransformPoint(laserLR.GetPosition(1)), laserUpdateSpeed);
              StartCoroutine(updateLaserIEnum);
            }
            else
            {
              if (isLaserUpdating)
              {
                if (updateLaserIEnum != null)
                  StopCoroutine(updateLaserIEnum);

                isLaserUpdating = false;
              }


              previousLocation = hit.point;
              laserLR.SetPosition(1, laserLR.transform.InverseTransformPoint(hit.point));

              laserParticle.transform.position = laserLR.transform.TransformPoint(laserLR.GetPosition(1));
              laserParticle.GetComponentInChildren<Animator>().Play("Hit");
            }
          }
        }
      }
      else
      {
        // With no hit and time frozen, the beam keeps its current end.
        if (GameManager.instance.isTimeFrozen)
          return;

        isCutout = false;

        if (laserPair != null)
        {
          if (!laserPair.isCutout)
          {
            isPairCutout = false;
            // The open-air end lies laserDistance along the origin's right axis, flipped by x
            // scale and converted into line-local space.
            laserLR.SetPosition(1, laserLR.transform.InverseTransformPoint(laserOrigin.transform.right * transform.localScale.x * laserDistance + (Vector3)laserOrigin.transform.position));
          }
          else
          {
            isPairCutout = true;
            laserLR.SetPosition(1, laserLR.GetPosition(1));
          }


        }
        else
        {
          laserLR.SetPosition(1, laserLR.transform.InverseTransformPoint(laserOrigin.transform.right * transform.localScale.x * laserDistance + laserOrigin.transform.position));
          laserParticle.transform.position = laserLR.transform.TransformPoint(laserLR.GetPosition(1));
        }


      }
    }
    else
    {
      if (laserLR.enabled)
        laserLR.enabled = false;
    }
  }

  /// <summary>
  /// The target point is copied from the hit when the coroutine starts, so a hit that moves later
  /// is not followed.
  /// </summary>
  private IEnumerator UpdateLaserCoroutine(LineRenderer lr, RaycastHit2D hit2d, Vector3 a, float speed)
  {
    // Deactive the particle effect's hit
    laserParticle.GetComponentInChildren<Animator>().Play("Idle");

    float t = 0f;
    while(t < 1f)
    {
      // Each step adds speed * deltaTime / distance, using only the local x distance. Example: a
      // distance of 20, speed 100 and deltaTime 0.02 add 0.1 per frame, so the beam arrives in ten
      // frames.
      t += 1 / (Vector2.Distance(new Vector2(laserLR.transform.InverseTransformPoint(a).x, 0), new Vector2(laserLR.transform.InverseTransformPoint(hit2d.point).x, 0)) / (speed * Time.deltaTime));

      // Only local x is interpolated and y is fixed at 0, so the beam is taken to lie along the
      // line's local x axis.
      lr.SetPosition(1, Vector2.Lerp(new Vector2(laserLR.transform.InverseTransformPoint(a).x, 0), new Vector2(laserLR.transform.InverseTransformPoint(hit2d.point).x, 0), t));

      laserParticle.transform.position = laserLR.transform.TransformPoint(lr.GetPosition(1));

      if (!GameManager.instance.playerIsInLaunchMode)
      {
        yield return null;
      }
      else
      {
        // While the player is in launch mode, growth pauses mid-way and resumes once launch mode
        // ends.
        yield return new WaitUntil(() => GameManager.instance.playerIsInLaunchMode == false);
      }
    }

    // On arrival, the end snaps exactly onto the hit, the hit effect plays again, and a
    // destructible platform there is marked.
    isCutout = true;
    lr.SetPosition(1, laserLR.transform.InverseTransformPoint(hit2d.point));

    laserParticle.transform.position = laserLR.transform.TransformPoint(lr.GetPosition(1));
    laserParticle.GetComponentInChildren<Animator>().Play("Hit");

    // Platform Check
    if (hit2d.collider.GetComponent<LaserDestructiblePlatform>() != null)
    {
      hit2d.collider.GetComponent<LaserDestructiblePlatform>().isHitByLaser = true;
    }

    isLaserUpdating = false;

    // Clearing the handle shows that no growth is pending.
    updateLaserIEnum = null;
  }
}
