/*
 * Drives a platform that moves in whole-unit steps along its Speed vector, with its direction set
 * by the age stage of the TwoStageAger on plantScript: Youngest uses the original speed and Oldest
 * the reversed one. Each LateUpdate first gathers the Actors touching each side, then moves the
 * platform, carrying riders on top and pushing Actors on the leading side, and halts at a
 * bumper-layer collider. While the time freeze is on, Speed and the animator are zeroed, then
 * restored from previousSpeed. On player respawn, a GameManager event returns the platform to its
 * top or bottom anchor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MovingPlantPlat : MonoBehaviour, IPlatform {

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Transform topPlatformPosition;

    [SerializeField]
    private Transform botPlatformPosition;

    [Header("Speed/Direction of the Movement")]
    public Vector2 Speed;

    [Header("Squash & Stretch")]
    public Transform SpriteHolder;

    [Header("Bumper Layer")]
    public LayerMask bumper_layer;
    public LayerMask entities_layer;

    private Collider2D myCollider;
    private Collider2D stalkCollider;

    /// <summary>
    /// Stage read in Awake; ResetScript uses it to pick the respawn anchor.
    /// </summary>
    public TwoStageAger.AgeStage originalAgeStage;
    /// <summary>
    /// Copy of the plant's current stage, refreshed every LateUpdate; it decides the sign of Speed.
    /// </summary>
    public TwoStageAger.AgeStage ageStage;
    public GameObject plantScript;

    public bool move;
    public bool endReached;

    [SerializeField]
    private Vector2 originalSpeed;
    [SerializeField]
    private Vector2 previousSpeed;
    /// <summary>
    /// Fractional distance not yet applied on each axis; only whole units reach the transform.
    /// </summary>
    public Vector2 movementCounter = Vector2.zero;
    public Vector2 SpriteScale = Vector2.one;

    /// <summary>
    /// Actors found on each side at the start of the current LateUpdate; the stepping methods use
    /// these lists rather than probing again after each unit step.
    /// </summary>
    [SerializeField]
    private List<Actor> EntitiesOnTop = new List<Actor>();
    [SerializeField]
    private List<Actor> EntitiesOnBot = new List<Actor>();
    [SerializeField]
    private List<Actor> EntitiesOnRight = new List<Actor>();
    [SerializeField]
    private List<Actor> EntitiesOnLeft = new List<Actor>();

    // Use this for initialization
    void Awake()
    {
        // The collider's bounds define every side probe, so it is cached before any movement runs.
        myCollider = GetComponent<Collider2D>();
        ageStage = plantScript.GetComponent<TwoStageAger>().ageStage;
        originalAgeStage = ageStage;
        originalSpeed = Speed;
        previousSpeed = Speed;

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

    }

    void OnEnable()
    {

        if (gameObject.activeSelf)
        {
            // Subscribes to the respawn event one frame late; if the object is deactivated within
            // that frame the coroutine stops and no listener is added.
            StartCoroutine(AddListener());
        }

    }

    void OnDisable()
    {
        // Unsubscribing here keeps a disabled platform from being moved by respawn resets.
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetScript);
    }
    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetScript);
    }

    /// <summary>
    /// Same one-frame delay as AddListener, applied to unsubscribing.
    /// </summary>
    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetScript);
    }

    /// <summary>
    /// A platform that started at Oldest returns to the top anchor, any other to the bottom; speed,
    /// stage and accumulator are left unchanged.
    /// </summary>
    void ResetScript()
    {
        if(originalAgeStage == TwoStageAger.AgeStage.Oldest)
        {
            transform.position = topPlatformPosition.position;
        }
        else
        {
            transform.position = botPlatformPosition.position;
        }

        if(stalkCollider != null)
        {
            // Puts the stalk's collider back on the solid layer when one is set.
            stalkCollider.gameObject.layer = GameManager.instance.solid_layer_value;
        }
    }
    void LateUpdate()
    {
        //check for what entities are on the platform
        EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);
        // The up probe above reaches 5.5 units over the top face, so Actors that far up also count
        // as riders.
        EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer);
        EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer);
        EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer);

        //if platform changes its age
        if(ageStage != plantScript.GetComponent<TwoStageAger>().ageStage)
        {
            ageStage = plantScript.GetComponent<TwoStageAger>().ageStage;
        }

        if (ageStage == TwoStageAger.AgeStage.Youngest)
        {

        }
       
        if (ageStage == TwoStageAger.AgeStage.Oldest)
        {
        }

        //platform movement
        if (Speed.x != 0 && move)
        {
            bool triggered = MoveHPlatform(Speed.x * Time.deltaTime);

            // The direction is set after the move, so a stage change takes effect on the next
            // frame. With an original x of 3, Youngest keeps 3 and Oldest gives −3.
            switch (ageStage)
            {
                case TwoStageAger.AgeStage.Youngest:
                    Speed.x = originalSpeed.x;
                    previousSpeed.x = Speed.x;
                    break;
                case TwoStageAger.AgeStage.Oldest:
                    Speed.x = originalSpeed.x * -1.0f;
                    previousSpeed.x = Speed.x;

                    break;
            }

        }

        if (Speed.y != 0 && move)
        {
            bool triggered = MoveVPlatform(Speed.y * Time.deltaTime);

            switch (ageStage)
            {
                case TwoStageAger.AgeStage.Youngest:
                    Speed.y = originalSpeed.y;
                    previousSpeed.y = Speed.y;
                    break;
                case TwoStageAger.AgeStage.Oldest:
                    Speed.y = originalSpeed.y * -1.0f;
                    previousSpeed.y = Speed.y;

                    break;
            }
        }

        // This check runs after the moves, so the first frozen frame still moves at the old speed;
        // the zeroed Speed then skips the movement blocks on later frames.
        if(GameManager.instance.isTimeFrozen)
        {
            if(Speed != Vector2.zero)
            {
                Speed = Vector2.zero;
            }
            if(animator != null && animator.speed != 0)
            {
                animator.speed = 0;
            }
        }

        else
        {
            // Restores the speed saved after the last move; movement resumes on the next
            // LateUpdate because this runs after the movement blocks.
            if(Speed != previousSpeed)
            {
                Speed = previousSpeed;
            }
            if (animator != null && animator.speed != 1)
            {
                animator.speed = 1;
            }


        }

    }

    /// <summary>
    /// Passes each scale axis through Calc.Approach with target 1 and 0.04, and writes the holder's
    /// scale only when it differs.
    /// </summary>
    void UpdateSprite()
    {
        SpriteScale.x = Calc.Approach(SpriteScale.x, 1, 0.04f);
        SpriteScale.y = Calc.Approach(SpriteScale.y, 1, 0.04f);

        Vector3 newScale = new Vector3(SpriteScale.x, SpriteScale.y, 1);
        if (SpriteHolder.localScale != newScale)
        {
            SpriteHolder.localScale = newScale;
        }
    }

    /// <summary>
    /// An Actor with several colliders in the probe is listed once, and colliders without an Actor
    /// are dropped.
    /// </summary>
    private List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer)
    {
        List<Actor> toReturn = new List<Actor>();

        Collider2D[] c = CheckColsInDirAll(dir, layer);


        if (c.Length > 0)
        {
            foreach (var col in c)
            {
                Actor a = col.GetComponent<Actor>();
                if (a && !toReturn.Contains(a))
                {
                    toReturn.Add(a);
                }
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Adds the frame's distance to the accumulator, moves by its rounded whole part and keeps the
    /// rest. At 30 units per second and 0.016 seconds per frame, 0.48 rounds to 0; the next frame
    /// 0.96 rounds to 1, the platform moves one unit and −0.04 is kept. Returns true only if a
    /// bumper stopped the move.
    /// </summary>
    public bool MoveHPlatform(float moveH)
    {
        movementCounter.x += moveH;
        int amount = (int)Mathf.Round(movementCounter.x);

        if (amount != 0)
        {
            movementCounter.x -= amount;
            return MoveHExactPlatform(amount);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Vertical counterpart of MoveHPlatform, using movementCounter.y.
    /// </summary>
    public bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;
        int amount = (int)Mathf.Round(movementCounter.y);

        if (amount != 0)
        {
            movementCounter.y -= amount;
            return MoveVExactPlatform(amount);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Moves one unit per pass. Before each step it probes half a unit ahead on the bumper layer,
    /// and a hit clears the x accumulator and returns true, dropping the remaining steps. After
    /// each step, riders on top move by the same unit, along with the riders of any RhinoEnemy
    /// among them, and Actors on the leading side are pushed. Dashing players are skipped among
    /// rhino riders and side pushes, but a dashing player on top is still carried.
    /// </summary>
    public bool MoveHExactPlatform(int moveH)
    {
        int sign = (int)Mathf.Sign(moveH);
        while (moveH != 0)
        {
            // if the platform would run into a bumper, it halts
            bool collided = CheckColInDir(Vector2.right * sign, bumper_layer);
            if (collided)
            {
                movementCounter.x = 0;
                return true;
            }

            // Move platform
            moveH -= sign;
            // Assigning a Vector2 sets z to 0.
            transform.position = new Vector2((transform.position.x + sign), (transform.position.y));

            // Check for entities on top of the platform
            if (EntitiesOnTop.Count > 0)
            {
                foreach (var entity in EntitiesOnTop)
                {
                    entity.MoveHExact(sign);

                    if (entity.GetComponent<RhinoEnemy>() != null)
                    {
                        foreach (var rider in entity.GetComponent<RhinoEnemy>().EntitiesOnTop)
                        {
                            if (rider.GetComponent<Player>() != null && rider.GetComponent<Player>().fsm.State == Player.States.Dash)
                            {
                                continue;
                            }
                            rider.MoveHExact(sign);
                        }
                    }
                }
            }

            // Check for entities on the side in front of the platform
            if (sign < 0)
            {
                if (EntitiesOnLeft.Count > 0)
                {
                    foreach (var entity in EntitiesOnLeft)
                    {
                        if (entity.GetComponent<Player>() != null && entity.GetComponent<Player>().fsm.State == Player.States.Dash)
                        {
                            continue;
                        }
                        entity.MoveHExact(sign);
                    }
                }
            }
            else if (sign > 0)
            {
                if (EntitiesOnRight.Count > 0)
                {
                    foreach (var entity in EntitiesOnRight)
                    {
                        if (entity.GetComponent<Player>() != null && entity.GetComponent<Player>().fsm.State == Player.States.Dash)
                        {
                            continue;
                        }
                        entity.MoveHExact(sign);
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Vertical counterpart of MoveHExactPlatform. Riders on top are carried both ways, except
    /// flying ones on downward steps, and Actors below are pushed only on downward steps.
    /// </summary>
    public bool MoveVExactPlatform(int moveV)
    {
        int sign = (int)Mathf.Sign(moveV);
        while (moveV != 0)
        {
            // if the platform would run into a bumper, it halts
            bool collided = CheckColInDir(Vector2.up * sign, bumper_layer);
            if (collided)
            {
                movementCounter.y = 0;
                return true;
            }

            // Move platform
            moveV -= sign;
            transform.position = new Vector2((transform.position.x), (transform.position.y + sign));

            // Check for entities on top of the platform
            if (EntitiesOnTop.Count > 0)
            {
                foreach (var entity in EntitiesOnTop)
                {
                    // Flying riders are left behind on every downward step and carried on every
                    // upward step.
                    if(entity.isFlying && sign < 0)
                    {
                        continue;
                    }
                    entity.MoveVExact(sign);

                    if (entity.GetComponent<RhinoEnemy>() != null)
                    {
                        foreach (var rider in entity.GetComponent<RhinoEnemy>().EntitiesOnTop)
                        {
                            if (rider.GetComponent<Player>() != null && rider.GetComponent<Player>().fsm.State == Player.States.Dash)
                            {
                                continue;
                            }
                            rider.MoveVExact(sign);
                        }
                    }
                }
            }

            // Check for entities below the platform when moving down
            if (sign < 0)
            {
                if (EntitiesOnBot.Count > 0)
                {
                    foreach (var entity in EntitiesOnBot)
                    {
                        if (entity.GetComponent<Player>() != null && entity.GetComponent<Player>().fsm.State == Player.States.Dash)
                        {
                            continue;
                        }
                        entity.MoveVExact(sign);
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Tests a strip 0.5 units deep just outside the collider's face in dir, inset 0.1 from the
    /// neighbouring edges. For a collider centred at (10, 0) with extents (2, 1), the right strip
    /// spans x 12 to 12.5 and y −0.9 to 0.9. Only the first nonzero axis of dir counts, and a zero
    /// dir leaves both corners at the origin.
    /// </summary>
    public bool CheckColInDir(Vector2 dir, LayerMask layer)
    {
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;

        if (dir.x > 0f)
        {
            min = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            max = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.x < 0f)
        {
            min = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            max = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.y > 0f)
        {
            min = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
            max = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }
        else if (dir.y < 0f)
        {
            min = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            max = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
        }

        return Physics2D.OverlapArea(min, max, layer);
    }

    /// <summary>
    /// Uses the same strips as CheckColInDir but returns every overlapping collider, and its upward
    /// strip is 5.5 units deep instead of 0.5.
    /// </summary>
    public Collider2D[] CheckColsInDirAll(Vector2 dir, LayerMask layer)
    {
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;

        if (dir.x > 0f)
        {
            min = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            max = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.x < 0f)
        {
            min = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            max = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.y > 0f)
        {
            min = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f + 5);
            max = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }
        else if (dir.y < 0f)
        {
            min = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            max = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
        }


        return Physics2D.OverlapAreaAll(min, max, layer);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.tag == "Stopper")
        {
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Stopper")
        {
        }
    }

    /// <summary>
    /// Returns the live Speed, which reads zero during a time freeze and carries the
    /// stage-dependent sign.
    /// </summary>
    public Vector2 GetPlatformSpeed()
    {
        return Speed;
    }
}
