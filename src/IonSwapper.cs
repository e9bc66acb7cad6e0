/*
 * Captures one Stage5Enemy or RhinoEnemy that stays inside its trigger. The creature is hidden,
 * its colliders are disabled, and it is pinned at freezePosition. A box collider takes over the
 * creature's size, and an IonKey is spawned at the player. On the next LateUpdate the creature's
 * current sprite is copied into the sprite masks and the "Cement" animation plays. IonSwitch,
 * reached through the key, swaps the player and the creature by their centre points and gives the
 * creature the player's ground, death-zone and facing state. It then restores the creature's
 * colliders, hides the masks and toggles the rooms. On respawn or disable the held creature is
 * deactivated instead of being released, and the key is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class IonSwapper : MonoBehaviour
{
    [SerializeField] private GameObject maskHolder;
    [SerializeField] private SpriteMask[] spriteMasks;

    private Animator animator;

    /// <summary>
    /// Cached in Awake; SetSpriteMasks loops over this count.
    /// </summary>
    private int spriteMasks_length;

    [Header("Room Properties")]
    [SerializeField] private RoomSwapper roomSwapper;

    [Header("Ion Key Properties")]
    [SerializeField] private IonKey ionKey;
    [SerializeField] private Transform spawnPosition;

    [Header("Creature Properties")]
    [SerializeField] private RhinoEnemy rhinoEnemy;
    [SerializeField] private Stage5Enemy stage5Enemy;
    [SerializeField] private Transform freezePosition;
    [SerializeField] private BoxCollider2D creatureShape;

    [SerializeField] private bool isCapturingAnim;

    private void Awake()
    {
        creatureShape.enabled = false;

        animator = GetComponent<Animator>();

        spriteMasks_length = spriteMasks.Length;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetScript);

        ResetScript();

    }

    private IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetScript);
    }

    private IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetScript);           
    }

    /// <summary>
    /// Restores colliders and flags on a held creature but leaves it inactive. Then it clears the
    /// capture, the masks and the player's key reference.
    /// </summary>
    private void ResetScript()
    {
        if (stage5Enemy != null)
        {
            stage5Enemy.gameObject.SetActive(false);
            stage5Enemy.myCollider.enabled = true;
            stage5Enemy.isGrabbed = false;
            if (stage5Enemy.topCollider != null)
            {
                stage5Enemy.topCollider.gameObject.SetActive(true);
            }
            creatureShape.enabled = false;
            stage5Enemy = null;
        }

        if (rhinoEnemy != null)
        {
            rhinoEnemy.gameObject.SetActive(false);
            rhinoEnemy.myCollider.enabled = true;
            rhinoEnemy.isGrabbed = false;
            rhinoEnemy.topCollider.gameObject.SetActive(true);
            creatureShape.enabled = false;
            rhinoEnemy = null;
        }

        isCapturingAnim = false;
        DisableSpriteMasks();
        ionKey.gameObject.SetActive(false);
        GameManager.instance.player.ionKey = null;
    }

    // Update is called once per frame
    void Update()
    {
        // Re-pinning every frame keeps the frozen creature from moving away through its own
        // behaviour.
        if(stage5Enemy != null)
        {
            stage5Enemy.transform.position = freezePosition.position;
        }

        if (rhinoEnemy != null)
        {
            rhinoEnemy.transform.position = freezePosition.position;
        }
    }

    private void LateUpdate()
    {
        // The masks are filled once per capture, with whatever sprite the creature shows at that
        // point. A Stage5Enemy is mirrored when facing Left; a RhinoEnemy is mirrored when facing
        // Right.
        if (isCapturingAnim)
        {
            if(stage5Enemy != null)
            {
                SetSpriteMasks(stage5Enemy.spriteRenderer.sprite, stage5Enemy.Facing == Facings.Left);
                isCapturingAnim = false;
            }

            if (rhinoEnemy != null)
            {
                SetSpriteMasks(rhinoEnemy.spriteRenderer.sprite, rhinoEnemy.Facing == Facings.Right);
                isCapturingAnim = false;
            }
        }
    }

    private void SpawnKey()
    {
        // Links the key back to this swapper so that IonKey.IonSwitch can call it.
        if(ionKey.ionSwapper == null)
        {
            ionKey.ionSwapper = this;
        }

        ionKey.transform.position = GameManager.instance.player.transform.position;
        // Activation runs IonKey.OnEnable, which attaches the key to the player.
        ionKey.gameObject.SetActive(true);
    }

    public void IonSwitch(Player player)
    {
        // The player's centre is recorded before the player moves, because the creature must land
        // there afterwards.
        Vector3 originalPlayerPos = ionKey.player.currCenterPoint.position;

        if (stage5Enemy != null)
        {
            ionKey.player.transform.position = stage5Enemy.currCenterPoint.position;
            // Example: player centre at (2,1) and creature centre local offset (0,0.5) put the
            // creature's transform at (2,0.5), so its centre point sits where the player's centre
            // was.
            stage5Enemy.transform.position = originalPlayerPos - stage5Enemy.currCenterPoint.localPosition;

            DartBird dartBird = stage5Enemy.GetComponent<DartBird>();

            if(dartBird != null)
            {
                dartBird.SetStartFallPos();
            }

            stage5Enemy.isIonFrozen = false;
            stage5Enemy.onGround = player.onGround;
            stage5Enemy.isInDeathZone = player.isInDeathZone;
            stage5Enemy.Facing = player.Facing;
            // Keeps the speed's magnitude and takes its sign from the integer value of
            // player.Facing. If that value is -1 and Speed.x is 3, the new x is -3.
            stage5Enemy.Speed = new Vector2(Mathf.Abs(stage5Enemy.Speed.x) * (int)player.Facing, stage5Enemy.Speed.y);
            stage5Enemy.sr.enabled = true;
            stage5Enemy.myCollider.enabled = true;
            if (stage5Enemy.topCollider != null)
            {
                stage5Enemy.topCollider.gameObject.SetActive(true);
            }
            creatureShape.enabled = false;
            stage5Enemy = null;
        }

        if (rhinoEnemy != null)
        {
            ionKey.player.transform.position = rhinoEnemy.currCenterPoint.position;
            rhinoEnemy.transform.position = originalPlayerPos - rhinoEnemy.currCenterPoint.localPosition;
            rhinoEnemy.isIonFrozen = false;
            rhinoEnemy.onGround = player.onGround;
            rhinoEnemy.isInDeathZone = player.isInDeathZone;
            rhinoEnemy.Facing = player.Facing;
            // A RhinoEnemy takes its direction through previousSpeed instead of Speed.
            rhinoEnemy.previousSpeed = new Vector2(Mathf.Abs(rhinoEnemy.previousSpeed.x) * (int)player.Facing, rhinoEnemy.previousSpeed.y);
            rhinoEnemy.spriteRenderer.enabled = true;
            rhinoEnemy.myCollider.enabled = true;
            rhinoEnemy.topCollider.gameObject.SetActive(true);
            creatureShape.enabled = false;
            rhinoEnemy = null;
        }
           
        DisableSpriteMasks();
        // Rooms toggle only after the creature has been released.
        roomSwapper.SwapRooms();
    }

    private void DisableSpriteMasks()
    {
        // Returns the animator to "Idle" and hides the mask holder if one is assigned.
        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            animator.Play("Idle");
        }

        if (maskHolder != null)
        {
            maskHolder.SetActive(false);
        }
    }

    private void SetSpriteMasks(Sprite sprite, bool isFacingLeft)
    {
        // An x scale of -1 mirrors every mask under the holder.
        maskHolder.transform.localScale = new Vector2(isFacingLeft ? -1 : 1, 1);

        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Cement"))
        {
            animator.Play("Cement");
        }

        for (int i = 0; i < spriteMasks_length; i++)
        {
            spriteMasks[i].sprite = sprite;
        }

        if(maskHolder != null)
        {
            maskHolder.SetActive(true);
        }
    }

    /// <summary>
    /// Runs on every physics step while something overlaps the trigger. A new capture is attempted
    /// only while neither creature field is set, so at most one creature is held.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
            return;

        if(stage5Enemy == null && rhinoEnemy == null)
        {
            stage5Enemy = collision.GetComponent<Stage5Enemy>();
            // A collider carrying a Stage5Enemy is never checked for RhinoEnemy.
            if(stage5Enemy == null)
            {
                rhinoEnemy = collision.GetComponent<RhinoEnemy>();
            }


            if (stage5Enemy != null)
            {
                // Immobile or ghost creatures are rejected, and the field is cleared so later
                // contacts can still be tried.
                if (stage5Enemy.isImmobile || stage5Enemy.isGhost)
                {
                    stage5Enemy = null;
                    return;
                }

                isCapturingAnim = true;

                Vector2 offset = Vector2.zero;

                Glowbug glowbug = stage5Enemy.GetComponent<Glowbug>();

                if (glowbug != null)
                {
                    // A Prime glowbug plays "Prime", returns to its original parent and releases a
                    // stuck player. It also gives the box a fixed offset of (0,-0.2) instead of
                    // its collider's offset.
                    if (glowbug.ageStage == FiveStageAger.AgeStage.Prime)
                    {
                        glowbug.animator.Play("Prime");

                        offset = new Vector2(0f, -0.2f);
                        glowbug.transform.parent = glowbug.originalParentTF;

                        glowbug.PlayerUnStick(glowbug.stickPlayer);
                    }


                }

                WhaleEnemy whaleEnemy = stage5Enemy.GetComponent<WhaleEnemy>();

                if (whaleEnemy != null)
                {
                    // A Prime whale that carries a rider puts that player back into the Normal
                    // state and clears the ride before capture.
                    if(whaleEnemy.fsm.State == Stage5Enemy.States.Prime)
                    {
                        if (whaleEnemy.player != null)
                        {
                            whaleEnemy.player.fsm.ChangeState(Player.States.Normal);

                            whaleEnemy.SetPlayerRide(null);
                        }

                    }
                }

                // The box takes the world-space bounds size of the creature's collider.
                creatureShape.size = new Vector2(stage5Enemy.myCollider.bounds.size.x, stage5Enemy.myCollider.bounds.size.y);
                if (offset != Vector2.zero)
                {
                    creatureShape.offset = offset;
                }
                else
                {
                    creatureShape.offset = new Vector2(stage5Enemy.myCollider.offset.x, stage5Enemy.myCollider.offset.y);
                }

                creatureShape.enabled = true;
                stage5Enemy.myCollider.enabled = false;
                if (stage5Enemy.topCollider != null)
                {
                    stage5Enemy.topCollider.gameObject.SetActive(false);
                }
                stage5Enemy.sr.enabled = false;
                stage5Enemy.isIonFrozen = true;
                // Subtracting the centre point's local offset places the creature's centre point
                // at freezePosition; the box is then moved onto the creature.
                stage5Enemy.transform.position = freezePosition.position - stage5Enemy.currCenterPoint.localPosition;
                creatureShape.transform.position = stage5Enemy.transform.position;
                SpawnKey();
            }

            if (rhinoEnemy != null)
            {
                if (rhinoEnemy.isGhost)
                {
                    rhinoEnemy = null;
                    return;
                }

                isCapturingAnim = true;

                creatureShape.size = new Vector2(rhinoEnemy.myCollider.bounds.size.x, rhinoEnemy.myCollider.bounds.size.y);
                creatureShape.offset = new Vector2(rhinoEnemy.myCollider.offset.x, rhinoEnemy.myCollider.offset.y);
                creatureShape.enabled = true;
                rhinoEnemy.myCollider.enabled = false;
                rhinoEnemy.topCollider.gameObject.SetActive(false);
                rhinoEnemy.spriteRenderer.enabled = false;
                rhinoEnemy.isIonFrozen = true;
                rhinoEnemy.transform.position = freezePosition.position - rhinoEnemy.currCenterPoint.localPosition;
                creatureShape.transform.position = rhinoEnemy.transform.position;
                SpawnKey();
            }
        }
    }
}
