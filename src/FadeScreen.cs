/*
 * Fades the alpha of a SpriteRenderer, UI Image or Tilemap on gameObjectToFade, or on this object
 * when none is set, toward fadeToValue. A fade starts on enable or while the player stays in the
 * trigger. FadeTo waits fadeStartDelay in real time and lerps alpha over secondsToFade. After
 * loadSceneWaitDur it can flag the level end and load sceneToLoad, deactivate this object, and
 * rearm the trigger. isFading keeps player-triggered fades from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

// Allows to fade sprite renderer, ui images, and tilemaps
public class FadeScreen : MonoBehaviour
{
    [SerializeField] private bool isTriggerOnEnable;
    [SerializeField] private bool isPlayerTriggerable = true;
    [SerializeField] private bool isResettable;
    [SerializeField] private bool isFading;
    

    public float fadeStartDelay;
    public float fadeToValue;
    public float secondsToFade;
    public float loadSceneWaitDur;

    public GameObject gameObjectToFade;

    [SerializeField] bool loadSceneAfterFade;
    public string sceneToLoad; // Optional, transition to scene after screen fade

    [SerializeField] bool isDisabledAfterFade;


    void Start()
    {
        
    }

    void Update()
    {
        
    }

    #region Event Triggers
    private void OnEnable()
    {
        if (isTriggerOnEnable)
        {

            if (gameObjectToFade != null)
                StartCoroutine(FadeTo(gameObjectToFade, fadeToValue, secondsToFade));
            else
                StartCoroutine(FadeTo(this.gameObject, fadeToValue, secondsToFade));
        }
    }
    
    IEnumerator FadeTo(GameObject go, float aValue, float timeToMove)
    {
        yield return new WaitForSecondsRealtime(fadeStartDelay);

        // Falls back to 1 when none of the three components exists. The start value comes from the
        // first match in SpriteRenderer, Image, Tilemap order, but every component present is
        // written.
        float alpha = 1f;
        
        if (go.GetComponent<SpriteRenderer>() != null) alpha = go.GetComponent<SpriteRenderer>().color.a;
        else if (go.GetComponent<Image>() != null) alpha = go.GetComponent<Image>().color.a;
        else if(go.GetComponent<Tilemap>() != null) alpha = go.GetComponent<Tilemap>().color.a;
        
        if (timeToMove <= 0)
            timeToMove = 0.01f;

        var t = 0.0f;

        while (t < 1.0f)
        {
            t += Time.deltaTime / timeToMove;

            // RGB is forced to white on each frame; only alpha is interpolated.
            Color newColor = new Color(1, 1, 1, Mathf.Lerp(alpha, aValue, t));

            if (go.GetComponent<SpriteRenderer>() != null)
                go.GetComponent<SpriteRenderer>().color = newColor;

            if (go.GetComponent<Image>() != null)
                go.GetComponent<Image>().color = newColor;

            if (go.GetComponent<Tilemap>() != null)
                go.GetComponent<Tilemap>().color = newColor;

            yield return null;
        }

        // Lerp clamps t at 1, so the last loop frame wrote aValue exactly, and these waits pass at
        // once unless the color changed elsewhere.
        if (go.GetComponent<SpriteRenderer>() != null)
        {
            if (alpha > aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<SpriteRenderer>().color.a <= aValue);
            }
            else if (alpha < aValue){
                yield return new WaitUntil(() => go.GetComponent<SpriteRenderer>().color.a >= aValue);
            }
        }

        if (go.GetComponent<Image>() != null)
        {
            if (alpha > aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<Image>().color.a <= aValue);
            }
            else if (alpha < aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<Image>().color.a >= aValue);
            }

        }

        if (go.GetComponent<Tilemap>() != null)
        {
            if (alpha > aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<Tilemap>().color.a <= aValue);
            }
            else if (alpha < aValue)
            {
                yield return new WaitUntil(() => go.GetComponent<Tilemap>().color.a >= aValue);
            }
        }

        // Uses scaled time, unlike the start delay, so this wait does not advance while timeScale
        // is zero.
        yield return new WaitForSeconds(loadSceneWaitDur);

        if (loadSceneAfterFade)
        {
            // Before loading, the level end is marked and the overworld checkpoint is set to 0.
            GameManager.instance.areaRecordManager.reachEndOfLevel = true;
            GameManager.instance.overworldCheckpointVal = 0;
            GameManager.instance.LoadScene(sceneToLoad);
            
        }

        if (isDisabledAfterFade)
        {
            this.gameObject.SetActive(false);
        }

        // Without isResettable, isFading stays true and the player trigger fires only once. The
        // OnEnable path never sets the flag.
        if (isResettable)
        {
            isFading = false;
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // OnTriggerStay2D fires on every physics step, and the isFading check limits it to one
        // running fade.
        if(collision.gameObject.tag == "Player" && this.enabled && !isFading && isPlayerTriggerable)
        {
            isFading = true;

            if (gameObjectToFade != null)
                StartCoroutine(FadeTo(gameObjectToFade, fadeToValue, secondsToFade));
            else
                StartCoroutine(FadeTo(this.gameObject, fadeToValue, secondsToFade));

            
        }
    }
    #endregion
}
