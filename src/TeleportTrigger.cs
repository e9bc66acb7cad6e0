/*
 * Moves the player to a fixed position or a target Transform once it stays in the trigger,
 * optionally playing an FMOD sound and wrapping the move in a screen fade. The coroutine handle in
 * enumerator doubles as a busy flag: OnTriggerStay2D starts Teleport only when it is null and
 * Teleport clears it at the end, so staying in the trigger cannot start overlapping teleports.
 * Awake decides whether a sound is used only from whether teleportEventPath is set, overriding the
 * inspector flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class TeleportTrigger : MonoBehaviour
{
    [SerializeField]
    private bool isDisabledAfterUse;

    [SerializeField]
    private float delayDuration;

    [SerializeField]
    private bool isTargettingGameObject;

    [SerializeField]
    private Vector2 teleportPos;

    [SerializeField]
    private Transform teleportGO;

    [SerializeField]
    private Player player;

    private IEnumerator enumerator;

    [SerializeField]
    private float fadeInDelay;

    [SerializeField]
    private float fadeInDuration;

    [SerializeField]
    private float fadeOutDelay;

    [SerializeField]
    private float fadeOutDuration;

    [Header("Sound Properties")]
    [SerializeField]
    private bool isUsingTeleportSound;

    [SerializeField]
    private Rigidbody2D soundSource;

    [EventRef]
    public string teleportEventPath;

    [SerializeField]
    private EventInstance teleportSound;
    private PLAYBACK_STATE playbackState;

    [Header("Fade Properties")]
    [SerializeField]
    private bool isUsingFadeProperties = true;

    void Awake()
    {
        if (soundSource == null)
        {
            // Used only as the attachment body for the sound; falls back to this object's
            // Rigidbody2D.
            soundSource = GetComponent<Rigidbody2D>();
        }

        if (!string.IsNullOrEmpty(teleportEventPath))
        {
            isUsingTeleportSound = true;
            teleportSound = RuntimeManager.CreateInstance(teleportEventPath);
        }
        else
        {
            isUsingTeleportSound = false;
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnDisable()
    {

    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            // The first Player found is cached, and later stays reuse it rather than the current
            // collider's component.
            if (player == null)
            {
                player = collision.GetComponent<Player>();
            }

            // return if player is ghost
            if (player != null && player.isGhost)
            {
                return;
            }

            if (enumerator == null)
            {
                enumerator = Teleport(collision.transform, true);
                StartCoroutine(enumerator);
            }
        }
    }

    private IEnumerator Teleport(Transform tf, bool isPlayer)
    {
        if (isPlayer)
        {
            // Movement is locked for the whole sequence and only unlocked after the move, so the
            // player cannot walk off during the fade.
            player.canMove = false;
        }

        // plays teleport sound
        if (isUsingTeleportSound)
        {
            RuntimeManager.AttachInstanceToGameObject(teleportSound, transform, soundSource);
            teleportSound.start();
        }

        // With Fade Properties
        if (isUsingFadeProperties)
        {
            GameManager.instance.screenFader.FadeIn(fadeInDelay, fadeInDuration);
            // The fade is waited out in full before delayDuration, so with fade-in delay 0.5,
            // duration 1 and delayDuration 0.2 the move happens 1.7 s after the coroutine starts.
            yield return new WaitForSeconds(fadeInDelay + fadeInDuration);
        }

        yield return new WaitForSeconds(delayDuration);

        // check if targetting game object or static position
        if (!isTargettingGameObject)
        {
            tf.position = teleportPos;
        }
        else
        {
            tf.position = teleportGO.position;
        }

        // With Fade Properties
        if (isUsingFadeProperties)
        {
            // The fade-out is started but not awaited, so movement returns and the trigger can
            // fire again while the screen is still fading back.
            GameManager.instance.screenFader.FadeOut(fadeOutDelay, fadeOutDuration);
        }

        if (isPlayer)
        {
            player.canMove = true;
        }

        if(isDisabledAfterUse)
        {
            gameObject.SetActive(false);
        }

        enumerator = null;
    }
}
