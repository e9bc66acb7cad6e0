/*
 * Drives a thrown shield that slides horizontally at Speed.x, moving one world unit at a time from
 * a fractional accumulator, and carries the actors standing on it. Each unfrozen LateUpdate first
 * gathers the riders above, then moves and pushes them, counts down the flight timer, and disables
 * the shield on a wall hit, on timeout, on overlap with a solid, or when it is stopped and not
 * launched. Update runs the looping float sound in step with the motion: it starts while Speed.x
 * is nonzero, fades out when it is zero, and pauses while game time is frozen. While active, the
 * object listens for the player respawn event, starting one frame after enable, and disabling
 * removes the listener and deactivates the object. All collision probes are axis-aligned areas
 * built from myCollider's bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.Events;
using FMOD.Studio;
using FMODUnity;

/// <summary>
/// The required BoxCollider2D is what Awake's GetComponent&lt;Collider2D&gt; fallback finds when
/// myCollider is left unassigned.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
 public class AntibodyShieldThrow : GhostActor, ITeleportable, IPlatform
 {
     /// <summary>
     /// Its Facing sets the sign of the throw in SetSpeed, and its ageStage decides in LateUpdate
     /// whether a stopped, unlaunched shield survives.
     /// </summary>
     public Antibody antibody;

     /// <summary>
     /// Records whether the previous Update saw frozen time, so the sound is paused or resumed only
     /// on the frame the freeze state changes, not on every frame.
     /// </summary>
     [SerializeField] private bool wasTimeFrozen = false;

     [Header("Shield Throw")]
     public float projectileDuration;
     /// <summary>
     /// Cleared by DisableSelf. While false, LateUpdate disables a shield whose Speed.x is zero
     /// unless the antibody is Old.
     /// </summary>
     public bool isLaunched = false;
     public SpriteRenderer sprite;

     [Header("Speed & SubPixel Movement Counter")]
     public Vector2 Speed; //Recordar que Speed.x es velocidad hacia la DERECHA!!!
     /// <summary>
     /// Holds the fractional part of horizontal motion not yet applied. For example, at Speed.x 50
     /// and deltaTime 0.016 it gains 0.8, which rounds to a one-unit step and leaves -0.2 for the
     /// next frame.
     /// </summary>
     public Vector2 movementCounter = Vector2.zero;

     [Header("Collision Layers")]
     public LayerMask solid_layer; //Escudo solo checkea con GAMEOBJECTS solids y platforms!!!!
     /// <summary>
     /// Only these layers are scanned above the shield each frame to find riders.
     /// </summary>
     [Header("LayerMasks")] public LayerMask entities_layer;
     [Header("Collider")] [SerializeField] public Collider2D myCollider;
     /// <summary>
     /// Passed as the exception list to every list-based check. Those checks loop over it, so its
     /// length changes how many times each hit is counted.
     /// </summary>
     [SerializeField] protected Collider2D[] ignoredColliders;

     /// <summary>
     /// Prefab emitted by DisableSelf, tinted with ghostColor or white and fading to fully
     /// transparent.
     /// </summary>
     [SerializeField] private GameObject disableParticle;

     [Header("Entity Check")] [SerializeField]
     public List<Actor> EntitiesOnTop = new List<Actor>();

     /// <summary>
     /// Nothing in this class adds to it. It only takes part in the rider filtering in
     /// MoveHExactPlatform.
     /// </summary>
     [SerializeField] public List<Actor> EntitiesOnBot = new List<Actor>();

     [Header("Sound Properties")]
     [EventRef]
     public string shieldFloatEventPath;
     
     /// <summary>
     /// Created once in Awake and reused across throws. It is started while moving, faded out when
     /// stopped or disabled, and released only in OnDestroy.
     /// </summary>
     [SerializeField]
     private EventInstance shieldFloatSound;
     /// <summary>
     /// Scratch value filled by getPlaybackState in Update.
     /// </summary>
     PLAYBACK_STATE playbackState;

     private void Awake()
     {
         if (myCollider == null)
         {
             myCollider = GetComponent<Collider2D>();

             if (myCollider == null)
             {
                 Debug.Log("AntibodyShieldThrow has no Collider2D component");
             }
         }
         
         // The instance is created for the object's whole lifetime, so enabling and disabling
         // never create or release sound instances.
         shieldFloatSound = RuntimeManager.CreateInstance(shieldFloatEventPath);
     }

     // Start is called before the first frame update
     void Start()
     {
     }

     // Update is called once per frame
     void Update()
     {
         if (!GameManager.instance.isTimeFrozen)
         {
             if (wasTimeFrozen)
             {
                 wasTimeFrozen = false;
                 
                 // The paused flag is read first, so setPaused(false) runs only if the freeze
                 // branch actually paused it.
                 shieldFloatSound.getPaused(out bool paused);
                 if (paused)
                 {
                     shieldFloatSound.setPaused(false);
                 }
             }
             
             if (Speed.x != 0)
             {
                 shieldFloatSound.getPlaybackState(out playbackState);
                 // Starting only from STOPPED keeps the loop from restarting every frame.
                 // Attaching the instance each time makes its 3D position follow this transform.
                 if (playbackState == PLAYBACK_STATE.STOPPED)
                 {
                     RuntimeManager.AttachInstanceToGameObject(shieldFloatSound, transform, GetComponent<Rigidbody2D>());
                     shieldFloatSound.start();
                 }
             }
             else
             {
                 // Runs every frame while Speed.x is zero. The fade-out mode lets a playing loop
                 // tail off instead of cutting.
                 shieldFloatSound.stop(STOP_MODE.ALLOWFADEOUT);
             }
         }
         else if (!wasTimeFrozen)
         {
             // The flag makes the pause happen once per freeze. The next unfrozen Update clears
             // the flag and resumes the sound.
             wasTimeFrozen = true;
             
             shieldFloatSound.setPaused(true);
         }
     }

     private void OnEnable()
     {
         // A coroutine can only start on an active object, and the listener is added one frame
         // later, so a respawn event raised in the enabling frame does not disable the shield.
         if (gameObject.activeSelf)
         {
             StartCoroutine(AddListener());
         }

         // Clears any scale change left from a previous throw before the shield is shown again.
         transform.localScale = Vector2.one;
     }

     protected override void OnDisable()
     {
         // The base GhostActor cleanup runs before the sound and listener are handled here.
         base.OnDisable();
         
         shieldFloatSound.stop(STOP_MODE.ALLOWFADEOUT);

         // Deactivating the GameObject below also stops a pending AddListener coroutine, because
         // Unity stops coroutines on inactive objects. So a shield disabled within a frame of
         // enabling never subscribes.
         GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
         // Forces the whole GameObject inactive even when only this component was disabled, so
         // activeSelf reflects the state that DisableSelf and OnEnable test.
         gameObject.SetActive(false);
     }

     private void OnDestroy()
     {
         shieldFloatSound.release();
     }

     IEnumerator AddListener()
     {
         // Waits one frame before subscribing.
         yield return null;

         GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableSelf);
     }

     IEnumerator RemoveListener()
     {
         // Uses the same one-frame delay as AddListener, but removes DisableSelf instead of adding
         // it.
         yield return null; // Wait a frame

         GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
     }

     public void SetSpeed(float val)
     {
         // The caller passes a magnitude and the antibody's facing supplies the sign. For example,
         // val 120 while facing left gives Speed.x -120.
         Speed.x = antibody.Facing == Facings.Right ? val : -val;
     }

     public void DisableSelf()
     {
         // SetActive(false) below makes activeSelf false at once, so later DisableSelf calls in
         // the same LateUpdate (for example a crash followed by the timer) return here and emit no
         // second particle.
         if (!gameObject.activeSelf)
         {
             return;
         }
         
         print("DisableSelf");
         Color col = isGhost ? ghostColor : Color.white;
         GameObject particle = GameManager.instance.Emit(disableParticle, transform.position);

         // The particle fades from the shield's color to the same RGB at alpha 0.
         particle.GetComponent<Particle>().startingColor = col;
         particle.GetComponent<Particle>().finalColor = new Color(col.r, col.g, col.b, 0f);
         isLaunched = false;
         // Deactivation fires OnDisable, which stops the float sound and unsubscribes from
         // respawn.
         gameObject.SetActive(false);
     }

     private void LateUpdate()
     {
         if (GameManager.instance.isTimeFrozen)
         {
             // While time is frozen, nothing moves, the timer holds and no disable checks run.
             return;
         }

         // Riders are gathered before moving so they are carried in the same frame the shield
         // moves.
         EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);

         //Mover el escudo
         bool crashX = MoveHPlatform(Speed.x * Time.deltaTime);

         // A crash has already reset movementCounter and left the shield at its last free unit.
         if (crashX)
         {
             print("ShieldThrow Disable: Crash");
             DisableSelf();
         }

         if (projectileDuration > 0)
         {
             // For example, a duration of 0.5 at 60 frames per second lasts about 30 frames. An
             // exact 0 disables on the next LateUpdate.
             projectileDuration -= Time.deltaTime;
         }
         else
         {
             print("ShieldThrow Disable: Timer");
             DisableSelf();
         }

         // Disables the shield if a solid overlaps its collider inset by 0.1, even if no step was
         // attempted this frame.
         if (CollisionSelf(ignoredColliders, solid_layer))
         {
             print("ShieldThrow Disable: Something inside");
             DisableSelf();
         }

         if (!isLaunched)
         {
             // An unlaunched shield is kept while stopped only when the antibody is Old.
             if (Speed.x == 0 && antibody.ageStage != FiveStageAger.AgeStage.Old)
             {
                 DisableSelf();
             }
         }
     }

     #region Controllers

     /// <summary>
     /// Returns true only when a step was blocked. Mathf.Round sends halves to the even integer.
     /// For example, 0.3 plus 0.8 gives 1.1, which steps 1 unit and keeps 0.1, and -0.6 steps -1
     /// and keeps 0.4.
     /// </summary>
     public bool MoveHPlatform(float moveH)
     {
         movementCounter.x += moveH;

         // Calls between whole-unit crossings only add to the counter and return false.
         int moveAmountX = (int) Mathf.Round(movementCounter.x);

         if (moveAmountX != 0)
         {
             movementCounter.x -= moveAmountX;
             return MoveHExactPlatform(moveAmountX);
         }

         return false;
     }


     public bool MoveHExactPlatform(int moveH)
     {
         // Mathf.Sign(0) is 1, but with moveH 0 the loop never runs and the result is false.
         int sign = (int) Mathf.Sign(moveH);
         while (moveH != 0)
         {
             // Each unit is probed before it is taken, using a 0.5-wide strip past the leading
             // edge, so the shield stops flush at the last unit where it is free.
             bool cantMove = CheckColInDir(Vector2.right * sign, ignoredColliders, solid_layer);
             if (cantMove)
             {
                 // The leftover fraction is dropped, so the next frame starts fresh against the
                 // wall.
                 movementCounter.x = 0;
                 return true;
             }
             else
             {
                 moveH -= sign;
                 // One world unit per step. The next probe uses bounds from this new position.
                 transform.position = new Vector2(transform.position.x + sign, transform.position.y);

                 if (EntitiesOnTop.Count > 0)
                 {
                     foreach (var entity in EntitiesOnTop)
                     {
                         // Riders also listed in EntitiesOnBot are excluded, and a rider is moved
                         // once per step.
                         if (EntitiesOnBot.Count > 0)
                         {
                             foreach (var entyBOT in EntitiesOnBot)
                             {
                                 if (entity != entyBOT)
                                 {
                                     // Riders flagged inWater are not pushed.
                                     if (!entity.inWater)
                                     {
                                         entity.MoveHExact(sign);
                                     }
                                     break;
                                 }
                             }
                         }else if (!entity.inWater)
                         {
                             entity.MoveHExact(sign);
                         }
                     }
                 }
             }
         }

         return false;
     }

     
     #endregion

     #region Collision Checks

     #region Entity Checks
     /// <summary>
     /// Returns distinct Actor components found in the probe area, without immobile actors and
     /// without actors whose ghost state differs from the shield's. The Contains check removes
     /// repeats that the exception overload of CheckColsInDirAll can return.
     /// </summary>
     private List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer)
     {
         List<Actor> active_objects = new List<Actor>();

         Collider2D[] hits = CheckColsInDirAll(dir, ignoredColliders, layer);

         if (hits.Length > 0)
         {
             foreach (var col in hits)
             {
                 var actor = col.GetComponent<Actor>();

                 if (actor && !active_objects.Contains(actor))
                 {
                     if (actor.isImmobile) {continue;}

                     if (actor.isGhost != isGhost) {continue;}
                     
                     active_objects.Add(actor);
                 }
             }
         }

         return active_objects;
     }

     #endregion

     #region Collision Checks

     //Regresara true si encuentra la layer del tag (dentro de esta funcion ignora si es trigger o no)
     //NOTA: this ignora tiles inactivas
     public bool CheckColInDir(Vector2 dir, LayerMask layer)
     {
         Vector2 topLeftArea = Vector2.zero;
         Vector2 botRightArea = Vector2.zero;

         // Probe shapes, checked in this order: a horizontal dir gives a 0.5-wide strip past the
         // side edge, inset 0.1 top and bottom, and a vertical dir gives a 0.5-tall strip past the
         // top or bottom, inset 0.1 at the sides. A zero dir gives the collider box inset 0.1 on
         // all sides. For example, bounds center (10,5) and extents (2,1) with dir right give the
         // corners (12,5.9) and (12.5,4.1). A diagonal dir uses its x sign.
         if (dir.x > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.x < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.y > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y);
         }
         else if (dir.y < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
         }else if (dir.x == 0 && dir.y == 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         
         bool cantMove = false;

         // No collider is excluded here. Any collider on the layer in the area makes the result
         // true.
         if (Physics2D.OverlapArea(topLeftArea, botRightArea, layer))
         {
             cantMove = true;
         }

         return cantMove;
     }

     //Ignora el collider pasado y si encuentra la layer pasada regresara true
     //NOTA: this ignora tiles inactivas
     public bool CheckColInDir(Vector2 dir, Collider2D[] colException, LayerMask layer)
     {
         bool cantMove = false;
         int colliderReference = 0;
         Vector2 topLeftArea = Vector2.zero;
         Vector2 botRightArea = Vector2.zero;

         if (dir.x > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.x < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.y > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y);
         }
         else if (dir.y < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
         }else if (dir.x == 0 && dir.y == 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }

         // The cheap single-overlap test runs first, and the full list is fetched only when
         // something is there.
         if (Physics2D.OverlapArea(topLeftArea, botRightArea, layer))
         {
             Collider2D[] cols = Physics2D.OverlapAreaAll(topLeftArea, botRightArea, layer);

             if (cols.Length > 0)
             {
                 foreach (var col in cols)
                 {
                     // A non-destructible hit is ignored when its GhostActor's ghost state differs
                     // from the shield's. A Destructibles hit is ignored only when both the shield
                     // and the hit are ghosts.
                     if (col.GetComponent<Destructibles>() == null)
                     {
                         if (col.GetComponent<GhostActor>() != null && col.GetComponent<GhostActor>().isGhost != isGhost)
                         {
                             continue;
                         }
                     }
                     else
                     {
                         if (isGhost && col.GetComponent<GhostActor>().isGhost)
                         {
                             continue;
                         }
                     }
                      // A hit adds one for each exception entry it differs from, provided it is
                      // not myCollider. Any count above zero blocks. With an empty exception array
                      // nothing is counted and the result is false.
                      foreach (var colE in colException)
                      {
                      
                          if (col != myCollider && col != colE)
                          {
                              colliderReference++;
                          }
                      }
                 }
             }
         }

         if (colliderReference > 0)
         {
             cantMove = true;
         }

         return cantMove;
     }

     /// <summary>
     /// Uses the same probe shapes as CheckColInDir, except that the upward strip reaches 10.5
     /// above the top edge, which is how far riders are searched for.
     /// </summary>
     public Collider2D[] CheckColsInDirAll(Vector2 dir, LayerMask layer)
     {
         Vector2 topLeftArea = Vector2.zero;
         Vector2 botRightArea = Vector2.zero;

         if (dir.x > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.x < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.y > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y + 10.5f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y);
         }
         else if (dir.y < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);

         }
         else if (dir.x == 0 && dir.y == 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         Collider2D[] cols = Physics2D.OverlapAreaAll(topLeftArea, botRightArea, layer);

         return cols;
     }

     /// <summary>
     /// The result lists each overlapping hit once for every exception entry it differs from, other
     /// than myCollider, so it can hold repeats. An empty exception array yields an empty result.
     /// </summary>
     public Collider2D[] CheckColsInDirAll(Vector2 dir, Collider2D[] colException, LayerMask layer)
     {
         List<Collider2D> checkedCols = new List<Collider2D>();

         List<Collider2D> cols = new List<Collider2D>();

         Vector2 topLeftArea = Vector2.zero;
         Vector2 botRightArea = Vector2.zero;

         if (dir.x > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.x < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }
         else if (dir.y > 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y + 10.5f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y);
         }
         else if (dir.y < 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
         }
         else if (dir.x == 0 && dir.y == 0)
         {
             topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
                 myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
             botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
                 myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
         }

         cols.AddRange(Physics2D.OverlapAreaAll(topLeftArea, botRightArea, layer));

         for (int x = 0; x < cols.Count; x++)
         {
             for (int y = 0; y < colException.Length; y++)
             {
                 if (cols[x] != myCollider && cols[x] != colException[y]) 
                 {
                     checkedCols.Add(cols[x]);
                 }
             }
         }

         return checkedCols.ToArray();
     }

     //Revisará si hay un collider en una posición donde se encuentre el Actor+un extra de posición de coliisión pasado
     //Se regresa TRUE si es un collider que no sea trigger y se pasa el extra pasado a la hora de llamar a la función
     //NOTA: this ignora tiles inactivas
     public bool CheckColAtPlace(Vector2 extraPos, Collider2D colException, LayerMask layer)
     {
         bool cantMove = false;

         Vector2 topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
             myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f) + extraPos;
         Vector2 botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
             myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f) + extraPos;
         
         if (Physics2D.OverlapArea(topLeftArea, botRightArea, layer))
         {
             Collider2D[] cols = Physics2D.OverlapAreaAll(topLeftArea, botRightArea, layer);

             if (cols.Length > 0)
             {
                 foreach (var col in cols)
                 {
                     if (col != myCollider && col != colException)
                     {
                         if (col.GetComponent<GhostActor>() != null && col.GetComponent<GhostActor>().isGhost != isGhost)
                         {
                             continue;
                         }
                         cantMove = true;
                         break;
                     }
                 }
             }
         }

         return cantMove;
     }

     //Revisará si hay un collider en una posición donde se encuentre el Actor+un extra de posición de coliisión pasado
     //Se regresa TRUE si es un collider que no sea trigger y se pasa el extra pasado a la hora de llamar a la función
     //NOTA: this ignora tiles inactivas
     public bool CheckColAtPlace(Vector2 extraPos, Collider2D[] colException, LayerMask layer)
     {
         bool cantMove = false;

         Vector2 topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
             myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f) + extraPos;
         Vector2 botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
             myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f) + extraPos;

         if (Physics2D.OverlapArea(topLeftArea, botRightArea, layer))
         {
             Collider2D[] cols = Physics2D.OverlapAreaAll(topLeftArea, botRightArea, layer);

             if (cols.Length > 0)
             {
                 foreach (var col in cols)
                 {
                      foreach (var colE in colException)
                      {
                          if (col != myCollider && col != colE)
                          {
                              if (col.GetComponent<GhostActor>() != null && col.GetComponent<GhostActor>().isGhost != isGhost)
                              {
                                  continue;
                              }
                              cantMove = true;
                              break;
                          }
                      }
                 }
             }
         }

         return cantMove;
     }

     //Revisará si el collider del Actor detecta alguna collider en la layermask indicada
     //Se regresa TRUE si es un collider que no sea trigger
     //NOTA: this ignora tiles inactivas
     public bool CollisionSelf(Collider2D[] colException, LayerMask layer)
     {
         bool cantMove = false;

         Vector2 topLeftArea = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
             myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
         Vector2 botRightArea = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
             myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);

         if (Physics2D.OverlapArea(topLeftArea, botRightArea, layer))
         {
             Collider2D[] cols = Physics2D.OverlapAreaAll(topLeftArea, botRightArea, layer);

             if (cols.Length > 0)
             {
                 foreach (var col in cols)
                 {
                     foreach (var colE in colException)
                     {
                         if (col != myCollider && col != colE)
                         {
                             if (col.GetComponent<GhostActor>() != null && col.GetComponent<GhostActor>().isGhost != isGhost)
                             {
                                 continue;
                             }
                             cantMove = true;
                             break;
                         }
                     }
                 }
             }
         }

         return cantMove;
     }

     #endregion

     #region Teleport
     public void Teleport(Vector2 newPos)
     {
         // Each rider is shifted by the same delta as the shield. For example, moving from (0,0)
         // to (5,2) takes a rider at (1,3) to (6,5). The riders are the ones found in the last
         // LateUpdate.
         Vector2 originalPos = transform.position;

         if (EntitiesOnTop.Count > 0)
         {
             for (int i = 0; i < EntitiesOnTop.Count; i++)
             {
                 EntitiesOnTop[i].transform.position = new Vector2(
                     EntitiesOnTop[i].transform.position.x + newPos.x - originalPos.x,
                     EntitiesOnTop[i].transform.position.y + newPos.y - originalPos.y);
             }
         }

         transform.position = newPos;
     }
     #endregion

     #region Platform

     /// <summary>
     /// The shield has no vertical platform motion. Both vertical moves return false without
     /// moving.
     /// </summary>
     public bool MoveVPlatform(float moveV)
     {
         return false;
     }

     public bool MoveVExactPlatform(int moveV)
     {
         return false;
     }

     /// <summary>
     /// Speed.y is never changed in this class, so callers only see horizontal platform speed from
     /// it.
     /// </summary>
     public Vector2 GetPlatformSpeed()
     {
         return Speed;
     }

     #endregion
     #endregion
 }
