using ProCamera2D = Com.LuisPedroFonseca.ProCamera2D;
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SpiderEnemy : Stage5Enemy {
    [Header("SpiderEnemy Properties")]
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] public Transform targetTransform;
    [SerializeField] private Actor grabbedActor;
    [SerializeField] public ProjectileShot grabbedProjectile;

    [SerializeField] private Transform spiderNestGO;
    [SerializeField] private Vector2 startingPos;
    [SerializeField] private float retractSpeed;
    [SerializeField] private Vector2 originalPos;

    [SerializeField] private Stage5Enemy grabStage5Enemy;
    [SerializeField] private RhinoEnemy grabRhinoEnemy;

    [Header("Web Spitter Properties")]
    [SerializeField] private GameObject webShotPrefab;
    [SerializeField] private List<GameObject> webShotPool;
    [SerializeField] private float shot_timer;
    [SerializeField] private float shotStartDelay;
    [SerializeField] private float shotCD;
    [SerializeField] private float shotSpeed;
    [SerializeField] private float shotDuration;
    [SerializeField] private Transform webShotSpawnPos;
    [SerializeField] public Collider2D[] shotIgnoredColliders;


    [Header("Spider Prime Properties")]
    [SerializeField] private Collider2D[] spiderGrabCheckColliders;
    [SerializeField] private Collider2D[] spiderWebCheckColliders;

    [SerializeField] private GameObject spiderWebstring;
    private SpriteRenderer spiderWebstringSR;
    private Animator spiderWebstringAnim;
    [SerializeField] private Transform maxGrabPosition;
    [SerializeField] private Transform maxGhostGrabPosition;
    [SerializeField] private float fallGrabSpeed;
    [SerializeField] private float pullGrabSpeed;
    [SerializeField] private bool isRetracting;

    [Header("Scorpion Properties")]
    [SerializeField] private Collider2D[] grabCheckColliders;
    [SerializeField] private GameObject scorpionGrabCollider;
    [SerializeField] public Transform thrownSpawnPos;
    [SerializeField] private Vector2 lastPlayerPos;
    [SerializeField] public GameObject thrownGO;
    [SerializeField] public float throwHoldDuration = 0.5f;
    [SerializeField] public float throwHold_timer;

    [SerializeField] private float throwSpeedProjectile;
    [SerializeField] private float throwSpeedActor;
    [SerializeField] private float throwDuration;

    [Header("Collider Range")]
    [SerializeField] private Vector2 colliderOffset;
    [SerializeField] private Vector2 youngAttackRange;
    [SerializeField] private Vector2 primeRangeOffset;
    [SerializeField] private Vector2 primeAttackRange;
    [SerializeField] private Vector2 oldAttackRange;
    [SerializeField] private Vector2 primeColliderGrabOffset;
    [SerializeField] private Vector2 primeGrabRange;

    [Header("Entity Check")]
    [SerializeField] public List<Actor> EntitiesOnBot = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnRight = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnLeft = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesInside = new List<Actor>();

    [Header("Sound Properties")]
    [SerializeField] float primeIdleSound_timer;
    [SerializeField] float primeIdleSoundMinDuration;
    [SerializeField] float primeIdleSoundMaxDuration = 1f;

    [FMODUnity.EventRef] public string primeIdleEventPath;
    [SerializeField] EventInstance primeIdleSound;

    [FMODUnity.EventRef] public string primePullUpEventPath;
    [SerializeField] EventInstance primePullUpSound;

    PLAYBACK_STATE playbackState;

    IEnumerator delayOldGrabAnimationIEnum;

    void Awake() {
        base.Awake();

        if (webShotSpawnPos == null) {
            webShotSpawnPos = transform;
        }

        if (thrownSpawnPos == null) {
            thrownSpawnPos = transform;
        }

        // startingPos and originalPos both record the spawn point. Prime detection is anchored
        // here rather than to the moving spider, so the search box stays fixed while the spider
        // drops.
        startingPos = transform.position;

        // If no web-specific ignore list is set, webs fall back to the enemy's own ignored
        // colliders.
        if (!shotIgnoredColliders.Any()) {
            shotIgnoredColliders = ignoredColliders;
        }

        primeIdleSound = RuntimeManager.CreateInstance(primeIdleEventPath);
        primePullUpSound = RuntimeManager.CreateInstance(primePullUpEventPath);

        spiderWebstringSR = spiderWebstring.GetComponent<SpriteRenderer>();
        spiderWebstringAnim = spiderWebstring.GetComponent<Animator>();

        // These buffers are reallocated whatever was serialized. OverlapAreaNonAlloc returns at
        // most the buffer length, so each scan sees no more than 8 (or 6) colliders.
        spiderGrabCheckColliders = new Collider2D[8];
        spiderWebCheckColliders = new Collider2D[8];

        grabCheckColliders = new Collider2D[6];

        originalPos = transform.position;

        shot_timer = shotStartDelay;

        ResetValues();
    }

    void OnEnable() {
        base.OnEnable();
    }

    void OnDisable() {
        base.OnDisable();
        primeIdleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        primePullUpSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        // Sounds stop immediately on disable, and grabbed or held objects are released so nothing
        // stays attached while the spider is inactive.
        ResetValues();
    }

    /// <summary>
    /// FMOD instances made in Awake are released only here, so they live as long as the object
    /// does.
    /// </summary>
    void OnDestroy() {
        primeIdleSound.release();
        primePullUpSound.release();
    }

    private void ResetProperties() {
        base.ResetProperties();
        ResetValues();
    }

    private void ResetValues() {
        spiderWebstring.SetActive(false);
        scorpionGrabCollider.SetActive(false);

        // Released before thrownGO is cleared, so a held actor gets its grabbed flag and sprite
        // restored.
        ReleaseGrabbedActor();
        ReleaseGrabbedProjectile();
        thrownGO = null;
    }

    void Update() {
        base.Update();
        onGround = OnGround();

        // The FMOD instances are paused once on entering a freeze and resumed once on leaving it.
        // wasTimeFrozen makes each edge run only once.
        if (!GameManager.instance.isTimeFrozen) {
            if (wasTimeFrozen) {
                wasTimeFrozen = false;
                primeIdleSound.getPaused(out bool p);
                if (p) {
                    primeIdleSound.setPaused(false);
                }

                primePullUpSound.getPaused(out p);
                if (p) {
                    primePullUpSound.setPaused(false);
                }


            }

        }
        else if (!wasTimeFrozen) {
            wasTimeFrozen = true;

            primeIdleSound.setPaused(true);
            primePullUpSound.setPaused(true);
        }

        // While alive, the spider and its top collider are kept on the one-way layer, so others
        // can stand on it and pass up through it. This is re-applied every frame because other
        // code may change the layer.
        if (ageStage != FiveStageAger.AgeStage.Death) {
            if (gameObject.layer != GameManager.instance.oneway_layer_value) {
                gameObject.layer = GameManager.instance.oneway_layer_value;
            }

            if (topCollider != null) {
                if (topCollider.gameObject.layer != GameManager.instance.oneway_layer_value) {
                    topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
                }
            }
        }
    }

    void LateUpdate() {
        base.LateUpdate();
        //transform position of the object is basically in the center of the transform

        if (ageStage == FiveStageAger.AgeStage.Death) {
            return;
        }

        // this gets all entities that is on top, right and left of this actor
        if (!GameManager.instance.isTimeFrozen) {
            EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);
            EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer);
            EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer);
            EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer);
            EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer);

            float moveV = Speed.y;

            // Vertical movement goes through the platform path so riders are carried and a grab is
            // tried on every downward unit.
            bool MoveV = MoveVPlatform(moveV * Time.deltaTime);

            //if we hit something then we can assume that we hit ceiling
            //through testing we notice that when just having spider collider, it shouldnt set the speed to 0
            //but when having a capsulecollider to the spider enemy, it bugs the speed to 0
            if (MoveV) {
                // A true result counts as a ceiling hit. In Prime, that ends the upward pull:
                // while holding something, the web spin plays once, and any upward hit starts
                // retracting.
                if (fsm.State == States.Prime) {
                    if (grabbedActor) {
                        if (Speed.y > 0) {
                            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeWebSpin")) {
                                ProCamera2D.ProCamera2DShake.Instance.Shake("LowImpact");
                                animator.Play("PrimeWebSpin");
                            }
                        }
                    }

                    if (Speed.y > 0) {
                        isRetracting = true;
                    }
                }

                if (isWallRunning) {
                    SetWallRun(false, false, null);
                    Speed.y = 0;
                }

                // Speed is zeroed on every hit. Otherwise the next frame keeps pushing into the
                // ceiling.
                Speed.y = 0;
            }

            if (animator != null) {
                // The animator is stopped while time is frozen and restored afterwards, so
                // animations pause along with the gameplay.
                if (animator.speed != 1) {
                    animator.speed = 1;
                }
            }
        }
        else {
            if (animator != null) {
                if (animator.speed != 0) {
                    animator.speed = 0;
                }
            }
        }
    }

    //State for the spiders: Prime, Old

    //------------------------------Infant State---------------------------

    void Infant_Enter() {
    }

    void Infant_Update() {
        if (GameManager.instance.isTimeFrozen) { return; }

        // we are at our original position, if we didnt do any action

        Speed.y = Mathf.Abs(retractSpeed);

        // if the spider is doing stuff such as retracting, we just return
        if (isInTransition) {
            return;
        }
    }

    void Young_Enter() {
        //set the animator's initial speed to 1 everytime enter state
        // can also do this in pretty much every state enter as well because land has the same problem as well

        targetTransform = null;

        shot_timer = shotStartDelay;
    }

    void Young_Update() {
        if (GameManager.instance.isTimeFrozen) { return; }

        Speed.y = Mathf.Abs(retractSpeed);

        if (isInTransition) {
            return;
        }

        // The detection box is centred on the spider plus colliderOffset and is youngAttackRange
        // in full size. For example, a range of (10,6) spans ±5 on x and ±3 on y.
        Vector2 a = (Vector2)transform.position + colliderOffset + new Vector2(-youngAttackRange.x / 2, -youngAttackRange.y / 2);
        Vector2 b = (Vector2)transform.position + colliderOffset + new Vector2(youngAttackRange.x / 2, youngAttackRange.y / 2);

        Player col = null;
        int num = Physics2D.OverlapAreaNonAlloc(a, b, grabCheckColliders, (int)playerLayer);

        for (int i = 0; i < num; i++) {
            if (grabCheckColliders[i] == null) {
                continue;
            }

            // Only the game's player counts as a target; other colliders on the player layer are
            // ignored.
            if (grabCheckColliders[i].gameObject == GameManager.instance.player.gameObject) {
                col = GameManager.instance.player;
            }
        }

        //somewhat works, bug: targetTransform stays EVEN when the player is gone from the spider's detection
        //however, dont we also want to check if the player is not dead? cause we still want the spider to attack the player if it is still in its area
        //even if it is dead, but then again it doesnt matter much
        if (col != null) {
            // Ghost and non-ghost live in separate layers of reality; the spider only targets a
            // player in its own one.
            if (col.isGhost == isGhost) {
                if (targetTransform == null) {
                    targetTransform = col.transform;
                }

                // It only spits once it has retracted to its spawn height or above.
                if (transform.position.y >= startingPos.y) {
                    WebShooting();
                }
            }
        }
        else {
            targetTransform = null;
        }
    }

    void WebShooting() {
        if (GameManager.instance.isTimeFrozen) { return; }
        //this confirm that the player is inside the area, but not withing the stop 

        if (shot_timer > 0) {
            //to look at the animator for the small spider
            shot_timer -= Time.deltaTime;

            if (transform.InverseTransformPoint(targetTransform.transform.position).x < 0) {
                Facing = Facings.Left;
            }

            if (transform.InverseTransformPoint(targetTransform.transform.position).x > 0) {
                Facing = Facings.Right;
            }
        }
        else {
            shot_timer = shotCD;

            animator.Play("YoungSpit");
        }

    }

    /// <summary>
    /// This is called using animation event
    /// </summary>
    public void SpawnWebAnimCall() {
        // The target can be cleared between the animation starting and this event, so the web is
        // skipped.
        if (targetTransform == null) {
            return;
        }

        ProCamera2D.ProCamera2DShake.Instance.Shake("LowImpact");
        SpawnWeb();
    }

    private void SpawnWeb() {
        //we look for something that is avaliable in the list, it could be null, hence the Find
        //since this is a web spitter, it will only spawn more web's after a duration so that the pooling only happens for at most 3 gameObject
        GameObject webb = webShotPool.Find(g => !g.activeSelf);

        //if it is null (means all objects are active, thus we instantiate more objects), then we create a new prefab
        if (webb == null) {
            if (enemySpawner != null) {
                webb = Instantiate(webShotPrefab, enemySpawner.transform);
            }
            else {
                webb = Instantiate(webShotPrefab);
            }

            webShotPool.Add(webb);
        }


        //once we have the web prefab, we will get the WebShot component and set the webShotProperties
        WebShot webShotProperties;
        if (webb.GetComponent<WebShot>() != null) {
            webShotProperties = webb.GetComponent<WebShot>();
        }
        else {
            print("GlowbugWeb doesnt exist within gameObj");
            return;
        }

        //set the spider's reference and detect the spider type and color
        webShotProperties.spiderEnemy = this;
        webShotProperties.isGhost = isGhost;

        webShotProperties.shotSpeed = shotSpeed;
        webShotProperties.shotDuration = shotDuration;

        // The list is copied for each shot so one web's changes don't change the shared array.
        webShotProperties.ignoredColliders = shotIgnoredColliders.ToList();

        if (webShotProperties.projectileSprite == null) {
            webShotProperties.projectileSprite = webShotProperties.GetComponentInChildren<SpriteRenderer>();
        }

        // Ghost webs skip deathGround collision and normal webs include it, via the layer bitmask.
        if (webShotProperties.isGhost) {
            webShotProperties.projectileSprite.color = ghostColor;
            webShotProperties.shotCollision &= ~(1 << GameManager.instance.deathGround_layer_value);
        }
        else {
            webShotProperties.projectileSprite.color = Color.white;
            //add deathground
            webShotProperties.shotCollision |= (1 << GameManager.instance.deathGround_layer_value);
        }

        //set the position of the spider's web to the mouth of the spider
        webb.transform.rotation = RotateGO(webShotSpawnPos.position, targetTransform.position);
        webb.transform.position = webShotSpawnPos.position;
        webb.SetActive(true);
    }

    void Young_Exit() {
        targetTransform = null;

        ResetValues();
    }

    // --------------------------Prime State--------------------
    void Prime_Enter() {
        targetTransform = null;
    }

    void Prime_Update() {
        if (GameManager.instance.isTimeFrozen) { return; }

        // if the spider is doing stuff such as retracting, we just return
        if (isInTransition) {
            return;
        }

        if (!spiderWebstring.activeSelf) {
            spiderWebstring.SetActive(true);
        }

        //if this is ghost, then we need to make everything ghost colored
        if (isGhost) {
            spiderWebstringSR.color = ghostColor;
        }
        else {
            spiderWebstringSR.color = Color.white;
        }

        // Only the grab limit for the current reality is kept active.
        if (maxGrabPosition.gameObject.activeSelf != !isGhost) {
            maxGrabPosition.gameObject.SetActive(!isGhost);
        }

        if (maxGhostGrabPosition.gameObject.activeSelf != isGhost) {
            maxGhostGrabPosition.gameObject.SetActive(isGhost);
        }

        //if the spider has reached back at its original spot, then set isRetracting to false
        if (transform.position.y >= startingPos.y) {
            isRetracting = false;
        }

        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Prime")) {
            primeIdleSound.getPlaybackState(out playbackState);

            // The idle sound restarts only after the previous one has stopped, with a random gap
            // between Min and Max seconds.
            if (playbackState == PLAYBACK_STATE.STOPPED) {
                if (primeIdleSound_timer > 0) {
                    primeIdleSound_timer -= Time.deltaTime;
                }
                else {
                    RuntimeManager.AttachInstanceToGameObject(primeIdleSound, transform, GetComponent<Rigidbody2D>());
                    primeIdleSound.start();

                    primeIdleSound_timer = Random.Range(primeIdleSoundMinDuration, primeIdleSoundMaxDuration);
                }
            }


        }
        else {
            primeIdleSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        if (animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeGrab")) {
            primePullUpSound.getPlaybackState(out playbackState);

            if (playbackState == PLAYBACK_STATE.STOPPED) {
                RuntimeManager.AttachInstanceToGameObject(primePullUpSound, transform, GetComponent<Rigidbody2D>());
                primePullUpSound.start();
            }
        }
        else {
            primePullUpSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        //if the spider has no grabbedActor, then it can detect
        if (!grabbedActor) {

            if (animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeWebSpin")) {
                return;
            }

            //if the spider is not retracting, it will try to detect any collider
            if (!isRetracting) {
                // The search box uses startingPos, not the current position, so the scan area does
                // not move with the descent.
                Vector2 a = startingPos + primeRangeOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
                Vector2 b = startingPos + primeRangeOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);



                int num = Physics2D.OverlapAreaNonAlloc(a, b, spiderGrabCheckColliders, (int)entities_layer);

                Collider2D col = null;

                for (int i = 0; i < num; i++) {
                    // Only Actors in the same reality are candidates.
                    if (spiderGrabCheckColliders[i].GetComponent<Actor>() != null) {
                        if (spiderGrabCheckColliders[i].GetComponent<Actor>().isGhost != isGhost) {
                            continue;
                        }
                    }
                    else {
                        continue;
                    }

                    if (targetTransform == null) {
                        targetTransform = spiderGrabCheckColliders[i].transform;
                    }

                    // A dead player is ignored and the scan moves on to later colliders.
                    if (targetTransform == GameManager.instance.player.transform && GameManager.instance.player.isDead) {
                        targetTransform = null;
                    }
                    else {

                        grabStage5Enemy = spiderGrabCheckColliders[i].GetComponent<Stage5Enemy>();

                        if (grabStage5Enemy != null) {
                            // Enemies that are dead, immobile or ion-frozen can't be grabbed.
                            if (grabStage5Enemy.fsm.State == States.Death || grabStage5Enemy.isImmobile || grabStage5Enemy.isIonFrozen) {
                                targetTransform = null;
                                continue;
                            }
                        }

                        grabRhinoEnemy = spiderGrabCheckColliders[i].GetComponent<RhinoEnemy>();

                        if (grabRhinoEnemy != null) {
                            if (grabRhinoEnemy.fsm.State == RhinoEnemy.States.Death || grabRhinoEnemy.isIonFrozen) {
                                targetTransform = null;
                                continue;
                            }
                        }

                        //basically, if the target transform is not the player and the target is below the spider, we nullify it
                        if (targetTransform != null) {
                            // Candidates at or below the spider's origin are dropped and the scan
                            // moves on to the next collider.
                            if (transform.InverseTransformPoint(spiderGrabCheckColliders[i].transform.position).y <= 0) {
                                targetTransform = null;
                                continue;

                            }
                        }

                        col = spiderGrabCheckColliders[i];
                        break;
                    }
                }

                // On a hit, the spider drops at fallGrabSpeed. With no target, it rises at
                // retractSpeed.
                if (col != null) {
                    spiderWebstringAnim.Play("Extend");
                    animator.Play("PrimeFall");
                    SpiderGrab();
                }
                else {
                    animator.Play("Prime");
                    //reset for it to find a new object
                    targetTransform = null;
                    Speed.y = Mathf.Abs(retractSpeed);
                }
            }
            else {
                animator.Play("Prime");
                Speed.y = Mathf.Abs(retractSpeed);
            }
        }
        else {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeWebSpin")) {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeGrab")) {
                    animator.Play("PrimeGrab");
                }
            }


            Speed.y = Mathf.Abs(pullGrabSpeed);

            // The hold breaks if the reality differs or the grabbed actor ends up more than 50
            // units away.
            if (grabbedActor.isGhost != isGhost || Vector2.Distance(grabbedActor.transform.position, transform.position) > 50) {
                ReleaseGrabbedActor();
                return;
            }

            float offset = 0;

            if (grabbedActor == GameManager.instance.player) {

                // A wall-running or dashing player, or one whose ionSwitch_timer is zero or less,
                // breaks free.
                if (GameManager.instance.player.fsm.State == Player.States.WallRun || GameManager.instance.player.fsm.State == Player.States.Dash || GameManager.instance.player.ionSwitch_timer <= 0) {
                    ReleaseGrabbedActor();
                    grabbedActor = null;
                    return;
                }

                offset = 2;
            }

            if (!grabbedActor.isGrabbed) {
                grabbedActor = null;
                return;
            }

            // The grabbed actor is pinned under the spider's collider bottom and corrected for its
            // pivot-to-centre gap; the player gets an extra 2 units.
            grabbedActor.transform.position = new Vector2(transform.position.x,
                                                  myCollider.bounds.center.y - myCollider.bounds.extents.y
                                                  - grabbedActor.GetComponent<Collider2D>().bounds.extents.y + offset
                                                  + (grabbedActor.transform.position.y - grabbedActor.currCenterPoint.transform.position.y));
            grabbedActor.Speed = Vector2.zero;
        }
    }



    private void SpiderGrab() {
        bool isAtOriginalPos = false;
        // This is an exact float compare; it is true only when no movement has happened since
        // spawn.
        if ((Vector2)transform.position == originalPos) {
            isAtOriginalPos = true;
        }

        Speed.y = Mathf.Abs(fallGrabSpeed) * -1;

        Vector2 a = (Vector2)transform.position + primeColliderGrabOffset + new Vector2(-primeGrabRange.x / 2, -primeGrabRange.y / 2);
        Vector2 b = (Vector2)transform.position + primeColliderGrabOffset + new Vector2(primeGrabRange.x / 2, primeGrabRange.y / 2);

        int num = Physics2D.OverlapAreaNonAlloc(a, b, spiderWebCheckColliders, (int)entities_layer);

        Collider2D col = null;
        for (int i = 0; i < num; i++) {
            if (spiderWebCheckColliders[i] == myCollider) {
                continue;
            }

            // Only GhostActors of the same reality are grabbed; moving platform enemies are
            // skipped.
            if (spiderWebCheckColliders[i].GetComponent<GhostActor>() != null) {
                if (spiderWebCheckColliders[i].GetComponent<GhostActor>().isGhost != isGhost) {
                    continue;
                }
            }
            else {
                continue;
            }

            if (spiderWebCheckColliders[i].GetComponent<EnemyMovingPlatform>() != null) {
                continue;
            }

            col = spiderWebCheckColliders[i];

            break;
        }

        if (col != null) {
            print("detectedCol2d " + col.gameObject.name);


            grabbedActor = col.GetComponent<Actor>();

            if (grabbedActor.isImmobile || grabbedActor.isIonFrozen) {
                grabbedActor = null;
            }

            //we reset the grabbedActor, incase the Actor is immobile
            if (grabbedActor == null) {
                return;
            }

            if (isAtOriginalPos) {
                Speed.y = 0;
            }

            if (grabbedActor == GameManager.instance.player) {

                if (GameManager.instance.player.transform.parent != null) {
                    GameManager.instance.player.transform.parent.GetComponent<WhaleEnemy>().SetPlayerRide(null);
                }

                GameManager.instance.player.fsm.ChangeState(Player.States.Grabbed);
                GameManager.instance.player.playerShift.isTouchingAgedObject = true;

                ProCamera2D.ProCamera2DShake.Instance.Shake("LowImpact");
            }

            grabbedActor.isGrabbed = true;

            if (!isAtOriginalPos) {
                // Mid-fall, the spider snaps to just above the grabbed actor so the thread lines
                // up.
                transform.position = new Vector2(transform.position.x, grabbedActor.myCollider.bounds.center.y + grabbedActor.myCollider.bounds.extents.y + myCollider.bounds.extents.y * 2);
            }
        }

    }

    private void ReleaseGrabbedActor() {
        if (grabbedActor != null) {
            grabbedActor.isGrabbed = false;
            grabbedActor.spriteRenderer.enabled = true;

            if (grabbedActor == GameManager.instance.player) {
                if (GameManager.instance.player.fsm.State == Player.States.Grabbed) {
                    GameManager.instance.player.fsm.ChangeState(Player.States.Normal);
                }

                GameManager.instance.player.playerAgeShooter.bowAndArmsAnimSR.enabled = true;

            }

            //even though i dont think this is needed yet i will try it out since it works for some things
            grabbedActor.transform.position = new Vector2(Mathf.Round(grabbedActor.transform.position.x), Mathf.Round(grabbedActor.transform.position.y));

        }
        //make the grabbedActor null
        grabbedActor = null;

    }

    private void ReleaseGrabbedProjectile() {
        if (grabbedProjectile != null) {
            grabbedProjectile.isThrown = false;
            grabbedProjectile.gameObject.SetActive(false);
        }
        grabbedProjectile = null;
    }

    /// <summary>
    /// This is called using animation event
    /// </summary>
    private void GrabTeleportAnimCall() {
        // Animation event: this teleports the grabbed actor to the nest and then releases it.
        if (grabbedActor == null) {
            return;
        }

        if (grabbedActor.GetComponent<Glowbug>() != null) {
            //we make the glowbug unstick from the player
            grabbedActor.GetComponent<Glowbug>().PlayerUnStick(null);
        }

        grabbedActor.transform.position = spiderNestGO.transform.position;
        ReleaseGrabbedActor();
    }

    void Prime_Exit() {
        primeIdleSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        primePullUpSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        ResetValues();
    }

    //--------------------------Old State-----------------------------
    void Old_Enter() {
        targetTransform = null;
    }

    void Old_Update() {
        if (GameManager.instance.isTimeFrozen) { return; }

        Speed.y = Mathf.Abs(retractSpeed);

        if (isInTransition) {
            return;
        }

        if (!scorpionGrabCollider.activeSelf) {
            scorpionGrabCollider.SetActive(true);
        }

        ScorpionThrow();
    }

    void ScorpionThrow() {
        //this is the method of grabbing the player (trigger only), then getting the player on animation event
        //'targetTransform' is the GameObject oin which the scorpion throws at instantly


        //when the thrownGO is assigned (aka its holding player), we continue to give the hold_time and play the animation for it
        if (thrownGO != null) {

            //if the thrownGO isnt active (means it is killed, we nullify the state)
            if (!thrownGO.activeSelf) {
                thrownGO = null;
                return;
            }

            Vector2 a = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
            Vector2 b = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);

            bool flag = false;
            Player col = null;
            int num = Physics2D.OverlapAreaNonAlloc(a, b, grabCheckColliders, (int)playerLayer);

            for (int i = 0; i < num; i++) {
                if (grabCheckColliders[i] == null) {
                    // A null entry ends the whole update for this frame, not just this entry.
                    return;
                }

                if (grabCheckColliders[i].gameObject == GameManager.instance.player.gameObject) {
                    col = GameManager.instance.player;
                }
            }

            if (col != null) {
                if (targetTransform == null) {
                    targetTransform = GameManager.instance.player.transform;
                }

                if (col.isGhost != isGhost) {
                    col = null;
                }

                if (transform.InverseTransformPoint(targetTransform.transform.position).x < 0) {
                    Facing = Facings.Left;
                }

                if (transform.InverseTransformPoint(targetTransform.transform.position).x > 0) {
                    Facing = Facings.Right;
                }

                // lastPlayerPos keeps the aim point after the target is cleared, so the throw
                // still has a direction.
                lastPlayerPos = targetTransform.position;

                flag = true;
            }

            if (col == null) {
                flag = false;
                if (targetTransform != null) {
                    lastPlayerPos = targetTransform.position;
                    targetTransform = null;
                }
            }

            //if true, it will continue the holding animation, false means it is not holding any actors
            if (throwHold_timer > 0) {
                if (!flag) {
                    throwHold_timer = 0;
                }

                //in order to not spam the animation, we create a coroutine to make sure it doesnt get spammed every frame.
                if (delayOldGrabAnimationIEnum == null) {
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldGrab")) {
                        delayOldGrabAnimationIEnum = DelayOldGrabAnimationCoroutine();
                        StartCoroutine(delayOldGrabAnimationIEnum);
                    }
                }

                throwHold_timer -= Time.deltaTime;
            }
            else {
                //once we are done with the holding, instead of falling down, we play a throw animation
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("OldGrab")) {
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldThrow")) {
                        animator.Play("OldThrow");
                    }
                }
            }
        }
        else {
            //we play this anim only when its not holding anything at the moment, if thrownGO wasnt null at the moment, play throw anim
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Old")) {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldThrow")) {
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldKill")) {
                        animator.Play("Old");
                    }
                }
            }
        }
    }

    /// <summary>
    /// just a trigger to delay when the first animation has to play
    /// </summary>
    /// <returns></returns>
    IEnumerator DelayOldGrabAnimationCoroutine() {
        // Two frames pass before thrownGO is checked again, because it may be killed in the
        // meantime.
        yield return null;
        yield return null;

        if (thrownGO != null) {

            //in order to not spam the animation, it is required that the thrownGO is either the Player GO or
            //a grabbable GO that is active, if thrownGO is killed prematurely, we just exit out of the coroutine to preserve CPU
            if (!thrownGO.activeSelf) {
                thrownGO = null;
                delayOldGrabAnimationIEnum = null;
                yield break;
            }
        }
        else {
            delayOldGrabAnimationIEnum = null;
            //we did not grab anything yet, we exit out the coroutine to preserve CPU
            yield break;
        }

        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldGrab")) {
            animator.Play("OldGrab");
        }

        delayOldGrabAnimationIEnum = null;
    }

    /// <summary>
    /// this is the animation call to throw up the GO
    /// </summary>
    public void ThrowHeldGOAnimCall() {
        ProCamera2D.ProCamera2DShake.Instance.Shake("LowImpact");

        if (thrownGO != null) {
            print("thrownGO " + thrownGO.gameObject.name);

            if (thrownGO.GetComponent<Actor>() != null) {
                thrownGO.GetComponent<Actor>().isGrabbed = false;
            }

            //we need this so we can ignore the GO so that it wont hit itself

            if (grabbedProjectile != null) {
                grabbedProjectile.ignoredColliders = shotIgnoredColliders.ToList();

                thrownGO.transform.position = thrownSpawnPos.position;
                thrownGO.transform.rotation = RotateGO(thrownSpawnPos.position, lastPlayerPos);

                grabbedProjectile.shotSpeed = throwSpeedProjectile;
                grabbedProjectile.shotTimer = throwDuration;
                grabbedProjectile.antibody = null;

                grabbedProjectile = null;
            }

            if (thrownGO.GetComponent<EMPBomb>() != null) {
                thrownGO.GetComponent<EMPBomb>().isThrown = true;

                //we need to set the last trigger value for emp bomb before nullifying targetTransform
                float Rad = Vector2ToRad(new Vector2(lastPlayerPos.x - thrownSpawnPos.position.x, lastPlayerPos.y - thrownSpawnPos.position.y));
                thrownGO.GetComponent<EMPBomb>().Speed = new Vector2(Mathf.Cos(Rad) * throwSpeedActor, Mathf.Sin(Rad) * throwSpeedActor);
                thrownGO.GetComponent<EMPBomb>().isGrabbed = false;
            }

            // Everything is released last, after the projectile and bomb have been set up.
            ReleaseGrabbedActor();
            ReleaseGrabbedProjectile();
            thrownGO = null;
        }
    }

    void Old_Exit() {
        scorpionGrabCollider.SetActive(false);
        targetTransform = null;

        ResetValues();
    }


    void Death_Enter() {
        base.Death_Enter();
    }

    public override IEnumerator LaunchTarget(Vector2 DashDir, float waitTime) {
        if (debug) { print("LaunchTarget"); }

        SetWallRun(false, false, null);

        // LaunchTarget ages the spider into death through its ager, and only an Infant leaves
        // transition right away.
        isInTransition = true;

        //make the actor go to the death state
        if (GetComponentInParent<ShiftProperties>() != null) {
            if (GetComponentInParent<ShiftProperties>().fiveStageAger != null) {
                GetComponentInParent<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
            }
        }
        //this is for when the object layer shifts to dangerless and is a child of the player mesh
        else if (GetComponentInChildren<ShiftProperties>().fiveStageAger != null) {
            GetComponentInChildren<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
        }

        if (fsm.State == States.Infant) {
            isInTransition = false;
        }
        yield break;
    }

    void UpdateSprite() {
        //flip the child sprite
        Vector3 spriteScale = new Vector3((int)Facing, transform.localScale.y, transform.localScale.z);
        if (SpriteHolder.transform.localScale != spriteScale) {
            SpriteHolder.transform.localScale = spriteScale;
        }
    }

    public override void Die() {
        //do this line of code first before calling base.die() as we want the spider to throw it and not have it destroyed in the die method
        if (grabbedActor != null) {
            if (grabbedActor.isGhost != isGhost) {
                ReleaseGrabbedActor();
            }
        }

        ReleaseGrabbedProjectile();

        base.Die();
    }

    /// <summary>
    /// for platforms, if the y speed is less than 0, we also wnat the Actors on the bottom collider to go up, hence modifying moveV.
    /// 'moveV' is the speed of what we think we are about to move, at speed 10, we can assume that the next frame will go at 10 speed
    /// </summary>
    /// <param name="moveV"></param>
    /// <returns></returns>
    public override bool MoveVPlatform(float moveV) {
        // Fractional movement builds up in movementCounter.y and only whole units are applied. For
        // example, 0.3 per frame gives 0.3, 0.6 (rounds to 1, leaves -0.4), 0.0, and so on.
        movementCounter.y += moveV;
        // Mathf.Round uses banker's rounding, so an exact 0.5 rounds to 0 and 1.5 rounds to 2.
        int num = (int)Mathf.Round(movementCounter.y);
        //if the speed is more than one, then we can assume that the actor is moving
        if (num != 0) {
            movementCounter.y -= num;
            return MoveVExactPlatform(num);
        }
        return false;
    }

    /// <summary>
    /// for platforms, if the y speed is less than 0, we also wnat the Actors on the bottom collider to go up, hence modifying moveV.
    /// </summary>
    /// <param name="moveV"></param>
    /// <returns></returns>
    public override bool MoveVExactPlatform(int moveV) {
        // The loop steps one unit per pass so every step can re-check collision and carry riders;
        // sign is fixed here because moveV shrinks toward zero.
        int sign = (int)Mathf.Sign(moveV);

        while (moveV != 0) {
            if (moveV < 0) {
                // While moving down, each unit step tries a grab, so a creature is caught at the
                // first unit where it overlaps the grab area rather than only when the fall
                // begins.
                SpiderGrab();
            }

            // Going up, the check is for ground above; going down, it is OnGround. A hit stops the
            // move, clears the sub-unit counter and returns true, and LateUpdate treats that as
            // touching the ceiling.
            bool flag = sign > 0 ? CheckColInDir(Vector2.up * sign, ignoredColliders, ground_layer) : OnGround();

            if (flag && !isStuck) {
                movementCounter.y = 0;
                return true;
            }

            moveV -= sign;
            // Positions move in whole units, so riders are moved by the same sign and stay in step
            // with the spider.
            transform.position = new Vector2(transform.position.x, transform.position.y + sign);

            //we do not want the bug where the Actor enemy that was on the platform/spider would not carry it
            if (EntitiesOnTop.Count > 0) {
                foreach (Actor a in EntitiesOnTop) {
                    // Flying riders are only carried while the spider moves up; on the way down
                    // they are left to their own movement.
                    if (a.isFlying && sign < 0) {
                        continue;
                    }

                    if (a.GetComponent<Player>() != null) {
                        if (a.GetComponent<Player>().fsm.State == Player.States.Dash || a.GetComponent<Player>().fsm.State == Player.States.WallRun) {
                            continue;
                        }
                    }

                    // When something is also below, every top rider that differs from it is moved
                    // once per step; rhinos and mobile Stage5 riders by their own platform move.
                    if (EntitiesOnBot.Count > 0) {
                        foreach (Actor b in EntitiesOnBot) {
                            if (a != b) {
                                if (a.GetComponent<RhinoEnemy>() != null) {
                                    a.GetComponent<RhinoEnemy>().MoveVExactPlatform(sign);
                                } else if (a.GetComponent<Stage5Enemy>() != null && !a.GetComponent<Stage5Enemy>().isImmobile) {
                                    a.GetComponent<Stage5Enemy>().MoveVExactPlatform(sign);
                                }
                                // Anything whose root is this spider is skipped, since it already
                                // moves with the transform and would otherwise move twice.
                                else if (a.transform.root != transform) {
                                    //making it so that if the object on the top and bottom are the same, then it means its being carried.
                                    a.MoveVExact(sign);
                                }
                                break;
                            }
                        }
                    }
                    //otherwise, if there is nothing below the spider when it goes upwwards we force it to go up along with the enemy/player
                    else if (a.transform.root != transform) {
                        a.MoveVExact(sign);
                    }
                }
            }

            // Only downward steps push entities below, so the spider carries them down with it
            // instead of passing through them.
            if (sign < 0) {
                if (EntitiesOnBot.Count > 0) {
                    foreach (Actor a in EntitiesOnBot) {
                        //we do not want to move the player when in water, as it has its mechanics when it tries to move
                        //in water. If we try to solve through the field FrictionScale, the player goes into the water and
                        //very slowly falls down slowly
                        if (a.GetComponent<Player>() != null && inWater) {
                            continue;
                        }

                        if (a.GetComponent<Player>() != null && a.GetComponent<Player>().fsm.State == Player.States.Dash) {
                            continue;
                        }

                        if (a.transform.root != transform) {
                            a.MoveVExact(sign);
                        }
                    }
                }
            }
        }

        return false;
    }

    //this is a debug function to draw the gizmo for the collider
    private void OnDrawGizmosSelected() {
        if (Application.isPlaying) {
            //below is creating a gizmo for the scorpion
            Vector2 a, b;

            //GREEN
            if (ageStage == FiveStageAger.AgeStage.Young) {
                Gizmos.color = Color.green;

                a = (Vector2)transform.position + colliderOffset + new Vector2(-youngAttackRange.x / 2, -youngAttackRange.y / 2);
                b = (Vector2)transform.position + colliderOffset + new Vector2(youngAttackRange.x / 2, youngAttackRange.y / 2);

                Gizmos.DrawLine(a, new Vector3(a.x, b.y));
                Gizmos.DrawLine(new Vector3(a.x, b.y), b);
                Gizmos.DrawLine(b, new Vector3(b.x, a.y));
                Gizmos.DrawLine(new Vector3(b.x, a.y), a);
            }


            //BLUE
            if (ageStage == FiveStageAger.AgeStage.Prime) {
                Gizmos.color = Color.blue;

                a = startingPos + primeRangeOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
                b = startingPos + primeRangeOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);

                Gizmos.DrawLine(a, new Vector3(a.x, b.y));
                Gizmos.DrawLine(new Vector3(a.x, b.y), b);
                Gizmos.DrawLine(b, new Vector3(b.x, a.y));
                Gizmos.DrawLine(new Vector3(b.x, a.y), a);

                //below is creating the gizmo to see if prime kills the player
                Gizmos.color = Color.cyan;

                a = (Vector2)transform.position + primeColliderGrabOffset + new Vector2(-primeGrabRange.x / 2, -primeGrabRange.y / 2);
                b = (Vector2)transform.position + primeColliderGrabOffset + new Vector2(primeGrabRange.x / 2, primeGrabRange.y / 2);

                Gizmos.DrawLine(a, new Vector3(a.x, b.y));
                Gizmos.DrawLine(new Vector3(a.x, b.y), b);
                Gizmos.DrawLine(b, new Vector3(b.x, a.y));
                Gizmos.DrawLine(new Vector3(b.x, a.y), a);
            }

            //MAGENTA
            if (ageStage == FiveStageAger.AgeStage.Old) {
                Gizmos.color = Color.magenta;

                a = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
                b = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);

                Gizmos.DrawLine(a, new Vector3(a.x, b.y));
                Gizmos.DrawLine(new Vector3(a.x, b.y), b);
                Gizmos.DrawLine(b, new Vector3(b.x, a.y));
                Gizmos.DrawLine(new Vector3(b.x, a.y), a);
            }
        }
        else {
            //below is creating a gizmo for the scorpion
            Gizmos.color = Color.green;
            Vector2 a = (Vector2)transform.position + colliderOffset + new Vector2(-youngAttackRange.x / 2, -youngAttackRange.y / 2);
            Vector2 b = (Vector2)transform.position + colliderOffset + new Vector2(youngAttackRange.x / 2, youngAttackRange.y / 2);

            Gizmos.DrawLine(a, new Vector3(a.x, b.y));
            Gizmos.DrawLine(new Vector3(a.x, b.y), b);
            Gizmos.DrawLine(b, new Vector3(b.x, a.y));
            Gizmos.DrawLine(new Vector3(b.x, a.y), a);

            //below is creating a gizmo for the spider
            Gizmos.color = Color.blue;
            a = (Vector2)transform.position + primeRangeOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
            b = (Vector2)transform.position + primeRangeOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);

            Gizmos.DrawLine(a, new Vector3(a.x, b.y));
            Gizmos.DrawLine(new Vector3(a.x, b.y), b);
            Gizmos.DrawLine(b, new Vector3(b.x, a.y));
            Gizmos.DrawLine(new Vector3(b.x, a.y), a);

            //below is creating the gizmo to see if prime kills the player
            Gizmos.color = Color.cyan;
            a = (Vector2)transform.position + primeColliderGrabOffset + new Vector2(-primeGrabRange.x / 2, -primeGrabRange.y / 2);
            b = (Vector2)transform.position + primeColliderGrabOffset + new Vector2(primeGrabRange.x / 2, primeGrabRange.y / 2);

            Gizmos.DrawLine(a, new Vector3(a.x, b.y));
            Gizmos.DrawLine(new Vector3(a.x, b.y), b);
            Gizmos.DrawLine(b, new Vector3(b.x, a.y));
            Gizmos.DrawLine(new Vector3(b.x, a.y), a);


            Gizmos.color = Color.magenta;
            a = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
            b = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);

            Gizmos.DrawLine(a, new Vector3(a.x, b.y));
            Gizmos.DrawLine(new Vector3(a.x, b.y), b);
            Gizmos.DrawLine(b, new Vector3(b.x, a.y));
            Gizmos.DrawLine(new Vector3(b.x, a.y), a);
        }
    }

    /// <summary>
    /// This returns a Z rotation that points from vec2 toward offset; for example, a target
    /// straight above gives 90 degrees.
    /// </summary>
    Quaternion RotateGO(Vector2 vec2, Vector2 offset) {
        // zeta is used to calculate the rotation in which the GameObject faces the offset
        float zeta = Vector2ToDegree(new Vector2(offset.x - vec2.x, offset.y - vec2.y));

        //we return the Quaternion so that the rotation is along the specified vector, we only rotate around Z so X and Y are 0
        return Quaternion.Euler(0f, 0f, zeta);
    }

    float Vector2ToRad(Vector2 vec2) {
        //arc tan 2
        float zeta = Mathf.Atan2(vec2.y, vec2.x);
        return zeta;
    }

    /// <summary>
    /// mathf.rad2deg
    /// </summary>
    /// <param name="vec2"></param>
    /// <returns></returns>
    float Vector2ToDegree(Vector2 vec2) {
        float zeta = Vector2ToRad(vec2);
        return zeta * Mathf.Rad2Deg;
    }
}
