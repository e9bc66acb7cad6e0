/*
 * A key that follows the player while it holds one. Each frame it sets its rigidbody position to
 * the player's ionKeyPosition, and it plays "Idle" unless the player's base layer is in the
 * "SwapFlip" state. On enable it falls back to GameManager's player, registers itself as
 * player.ionKey and takes GameManager's ignore layer. IonSwitch hands the player to its IonSwapper
 * and then resets the key: it drops the player, moves the key to the "UI" layer and deactivates
 * it. The same reset runs on player respawn and on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IonKey : MonoBehaviour
{
    public IonSwapper ionSwapper;

    public Player player;

    public Animator anim;
    public Rigidbody2D rb;

    void Awake()
    {
        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody2D>();
    }

    void Start()
    {
        if(GameManager.instance != null && player == null)
        {
            player = GameManager.instance.player;
        }
    }

    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }

        if (GameManager.instance != null && player == null)
        {
            player = GameManager.instance.player;
        }

        // Registration and the layer change happen only once a player is known, either assigned or
        // taken from GameManager.
        if (player != null)
        {
            player.ionKey = this;
            gameObject.layer = GameManager.instance.ignoreDefaults_layer_value;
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

    private void ResetScript()
    {
        player = null;
        gameObject.layer = LayerMask.NameToLayer("UI");
        // Deactivating triggers OnDisable, which removes the respawn listener and runs this reset
        // once more.
        gameObject.SetActive(false);
    }

    public void IonSwitch()
    {
        // The swapper uses this key's player field, so the key must have been enabled with a
        // player before IonSwitch is called.
        ionSwapper.IonSwitch(player);
        ResetScript();
    }

    // Update is called once per frame
    void Update()
    {
        if(player != null)
        {
            rb.position = player.ionKeyPosition.position;
            if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("SwapFlip"))
            {
                anim.Play("Idle");
            }
        }
    }
}
