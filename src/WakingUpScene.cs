/*
 * Runs a wake-up sequence driven by the stage counter eventValue. Half a second after enable,
 * ResetScene starts a dialogue, disables player control and sets the stage to -1. Update then
 * fades out fadeScreen on an Age release and moves to stage 0. In stages 0 to 3, currentValue
 * decays and Jump prompts top it up, and it sets this object's size and the campfire animation.
 * Dropping below playerDeathValue after stage 0 kills the player and loads loadToScene, and
 * reaching stage 4 fades this object out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Luminosity.IO;

public class WakingUpScene : MonoBehaviour
{
    [Header("DialogueSystem Values")]
    [SerializeField] private string level;

    [SerializeField] private int scene;

    [SerializeField] private int number;

    [Header("Fade Properties")]
    [SerializeField] private float fadeOutDuration;

    [Header("Waking Up Properties")]
    [SerializeField] int eventValue;

    [SerializeField] float currentValue;
    [SerializeField] float playerDeathValue;

    [SerializeField] float waitTimer;

    /// <summary>
    /// Indexed by stage: playerAnimations by eventValue + 1. decayValue and promptValue need four
    /// entries and thresholdValue three. waitDuration needs four, because stages 1 and 3 read it
    /// without a bounds check.
    /// </summary>
    [SerializeField] string[] playerAnimations;
    [SerializeField] float[] decayValue;
    [SerializeField] float[] thresholdValue;
    [SerializeField] float[] promptValue;
    [SerializeField] float[] waitDuration;

    [SerializeField] int imageSizeH;
    [SerializeField] int imageSizeV;

    /// <summary>
    /// Set by FadeTo and cleared only as stage -1 ends, so the closing fade for stage 4 starts only
    /// once.
    /// </summary>
    [SerializeField] bool isFading;

    [SerializeField] bool isReloading;

    [SerializeField] int loadToScene;

    [SerializeField] float secondsUntilLoadScene;

    [SerializeField] private GameObject fadeScreen;
    [SerializeField] private float fadeScreenDuration;
    [SerializeField] private GameObject campfire;
    [SerializeField] private GameObject promptImage;

    [SerializeField] private Player player;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the reset comes 0.5 s after enable
        // even if time is frozen.
        StartCoroutine(WaitToResetScene());
    }

    private void OnDisable()
    {
        // The player may already be gone when the scene unloads.
        if (player != null)
            player.GetComponent<Player>().enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Forces the player onto the clip for the next stage every frame, e.g. playerAnimations[0]
        // during stage -1; past the last entry nothing is forced.
        if (eventValue + 1 < playerAnimations.Length && player.gameObject.activeSelf == true)
        {
            if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName(playerAnimations[eventValue + 1]))
            {
                player.animator.Play(playerAnimations[eventValue + 1]);
            }
        }

        if (eventValue < 0)
        {
            if (InputManager.GetButtonUp("Age", PlayerID.One) && !DialogueSystem.instance.dialogueBox.activeSelf && !isFading)
            {
                StartCoroutine(FadeTo(0, fadeScreenDuration, fadeScreen, true));
            }

            // Once fadeScreen is inactive, whether faded by FadeTo or already off, the sequence
            // enters stage 0.
            if (fadeScreen.activeSelf == false)
            {
                eventValue += 1;
                isFading = false;
            }

            return;
        }

        // The death check is skipped at stage 0, so the first prompt can always be reached. The
        // player dies and the scene reloads once.
        if (eventValue != 0 && currentValue < playerDeathValue && !isReloading)
        {
            isReloading = true;
            player.Die();
            StartCoroutine(LoadScene());
        }

        // Size grows linearly with the meter; currentValue 2 with imageSizeH 50 gives a width of
        // 100.
        GetComponent<RectTransform>().sizeDelta = new Vector2(currentValue * imageSizeH, currentValue * imageSizeV);

        if (eventValue < 4)
        {
            // Decay uses scaled time, so while Time.timeScale is 0 at the stage 0 prompt the meter
            // stops falling.
            currentValue -= decayValue[eventValue] * Time.deltaTime;

            if (eventValue == 0 && currentValue < thresholdValue[eventValue])
            {
                Time.timeScale = 0;
                promptImage.SetActive(true);
                if (InputManager.GetButtonDown("Jump", PlayerID.One))
                {
                    if (Time.timeScale == 0)
                    {
                        Time.timeScale = 1;
                    }

                    // Adds the current stage's prompt value, then advances and loads the next
                    // stage's wait, in that order.
                    currentValue += promptValue[eventValue];
                    eventValue += 1;
                    waitTimer = waitDuration[eventValue];
                    promptImage.SetActive(false);
                }
            }

            // Also runs on the frame stage 0 advances, but a positive waitDuration[1] keeps the
            // prompt hidden until that wait expires.
            if (eventValue > 0)
            {
                if (waitTimer > 0)
                {
                    // Unscaled time keeps this countdown independent of the time scale.
                    waitTimer -= Time.unscaledDeltaTime;
                }
                else
                {
                    promptImage.SetActive(true);
                    if (InputManager.GetButtonDown("Jump", PlayerID.One))
                    {
                        currentValue += promptValue[eventValue];
                        if (eventValue == 2)
                        {
                            // Stage 2 advances only once the meter reaches thresholdValue[2]; with
                            // threshold 6, value 3 and promptValue 2, it takes two presses (3 to 5
                            // to 7).
                            if (currentValue >= thresholdValue[eventValue])
                            {
                                eventValue += 1;
                                waitTimer = waitDuration[eventValue];
                                promptImage.SetActive(false);
                            }
                        }
                        else
                        {
                            eventValue += 1;
                            // Advancing from stage 3 gives 4, which may lie past waitDuration, so
                            // the read is guarded here.
                            if (eventValue < waitDuration.Length)
                            {
                                waitTimer = waitDuration[eventValue];
                            }
                            promptImage.SetActive(false);
                        }
                    }
                }
            }
        }
        else if (!isFading)
        {
            // Fades this object to alpha 0 over fadeOutDuration and then deactivates it.
            StartCoroutine(FadeTo(0, fadeOutDuration, this.gameObject, true));
        }

        if (campfire != null)
        {
            // Thresholds are tested in rising order, so with thresholds 2, 4 and 6, a value of 5
            // past stage 0 plays Medium. Before stage 1 only Tiny can be chosen.
            if (currentValue <= thresholdValue[0])
            {
                if (!campfire.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Tiny"))
                {
                    campfire.GetComponent<Animator>().Play("Tiny");
                }
            }

            else if (currentValue <= thresholdValue[1] && eventValue > 0)
            {
                if (!campfire.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Small"))
                {
                    campfire.GetComponent<Animator>().Play("Small");
                }
            }

            else if (currentValue <= thresholdValue[2] && eventValue > 0)
            {
                if (!campfire.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Medium"))
                {
                    campfire.GetComponent<Animator>().Play("Medium");
                }
            }

            else
            {
                if (eventValue > 0)
                {
                    if (!campfire.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Large"))
                    {
                        campfire.GetComponent<Animator>().Play("Large");
                    }
                }
            }
        }
    }

    void ResetScene()
    {
        DialogueSystem.instance.level = level;
        DialogueSystem.instance.scene = scene;
        DialogueSystem.instance.number = number;
        DialogueSystem.instance.StartDialogue();
        // Stage -1 makes Update wait for the dialogue and the fade before the meter starts.
        eventValue = -1;

        // Player control stays off until OnDisable turns it back on.
        player.GetComponent<Player>().enabled = false;
    }

    /// <summary>
    /// Reads the starting alpha from a SpriteRenderer, or else an Image, defaulting to 1. It lerps
    /// to aValue on a white tint, waits until the alpha is within 0.3 of the target, then snaps it
    /// exactly and optionally deactivates the object.
    /// </summary>
    IEnumerator FadeTo(float aValue, float aTime, GameObject go, bool disableAfter)
    {
        isFading = true;

        float alpha = 1;

        if (go.GetComponent<SpriteRenderer>() != null)
        {
            alpha = go.GetComponent<SpriteRenderer>().color.a;
        }
        else if (go.GetComponent<Image>() != null)
        {
            alpha = go.GetComponent<Image>().color.a;
        }

        // t advances by deltaTime / aTime, so the fade lasts about aTime scaled seconds and stalls
        // while Time.timeScale is 0.
        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
        {
            Color newColor = new Color(1, 1, 1, Mathf.Lerp(alpha, aValue,t));

            if (go.GetComponent<SpriteRenderer>() != null)
            {
                go.GetComponent<SpriteRenderer>().color = newColor;
            }

            if (go.GetComponent<Image>() != null)
            {
                go.GetComponent<Image>().color = newColor;
            }

            yield return null;
        }

        if (go.GetComponent<SpriteRenderer>() != null)
        {
            if (alpha > aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<SpriteRenderer>().color.a <= (aValue + 0.3f));
            }

            else if (alpha < aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<SpriteRenderer>().color.a >= (aValue - 0.3f));
            }
        }

        if (go.GetComponent<Image>() != null)
        {
            if (alpha > aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<Image>().color.a <= (aValue + 0.3f));
            }

            else if (alpha < aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<Image>().color.a >= (aValue - 0.3f));
            }
        }

        // The final set covers the frame on which t passed 1 before the lerp reached aValue
        // exactly.
        if (go.GetComponent<SpriteRenderer>() != null)
        {
            go.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, aValue);
        }

        if (go.GetComponent<Image>() != null)
        {
            go.GetComponent<Image>().color = new Color(1, 1, 1, aValue);
        }

        if (disableAfter == true)
        {
            go.SetActive(false);
        }
    }

    IEnumerator LoadScene()
    {
        // Realtime wait, so the scene still loads after secondsUntilLoadScene even if time is
        // frozen.
        yield return new WaitForSecondsRealtime(secondsUntilLoadScene);

        GameManager.instance.LoadScene(loadToScene);
    }

    IEnumerator WaitToResetScene()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        ResetScene();
    }
}
