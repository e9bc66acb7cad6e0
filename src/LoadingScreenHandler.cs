/*
 * Shows a loading screen while a scene loads. Show fades an image in to full opacity and then
 * starts an async load with scene activation held back. Update shows the progress as a percentage
 * and lets the scene activate once loading has run for MIN_TIME_TO_SHOW seconds. When the
 * operation is done, or none was created, Hide resets all state. The int and string overloads
 * differ only in how the scene is named.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreenHandler : MonoBehaviour
{
    private AsyncOperation currentLoadingOperation;
    private bool isLoading;
    
    [SerializeField] private TMP_Text percentLoadedText;
    [SerializeField] private GameObject loadingScreenImage;
    [SerializeField] private float timeElapsed;
    [SerializeField] private float timeToFadeIn = 0.5f;      // Amount of seconds it takes to fade into black
    /// <summary>
    /// Minimum seconds after the load starts, not counting the fade-in, before the scene may
    /// activate.
    /// </summary>
    [SerializeField] private float MIN_TIME_TO_SHOW = 3.0f;


    private void Awake()
    {
        // Starts hidden so that isLoading and timeElapsed are clear before any Show.
        Hide();
    }
    
    private void Update()
    {
        if (isLoading)
        {
            // A scene that isn't in the build gives no operation; the screen is taken down again.
            if (currentLoadingOperation == null) { Hide(); return; }
            
            // While activation is held back, AsyncOperation.progress stops at 0.9, so the text
            // waits at 90% until activation is allowed.
            SetProgress(currentLoadingOperation.progress);
            
            if (currentLoadingOperation.isDone)
            {
                Hide();
            }
            else
            {
                // Counts scaled time, so a timeScale of 0 keeps the scene from activating.
                timeElapsed += Time.deltaTime;
                if (timeElapsed >= MIN_TIME_TO_SHOW)
                {
                    // Once activation is allowed, isDone turns true on a later frame, and that
                    // hides the screen.
                    currentLoadingOperation.allowSceneActivation = true;
                }
            }
        }
    }

    private void SetProgress(float progress)
    {
        // Rounds up, e.g. progress 0.123 shows 13%.
        percentLoadedText.text = (Mathf.CeilToInt(progress * 100)).ToString() + "%";
    }

    public void Show(int scene)
    {
        print("Show");
        // Only the alpha is reset to 0, so the fade always starts from transparent and keeps the
        // image's colour.
        loadingScreenImage.GetComponent<Image>().color = new Color(loadingScreenImage.GetComponent<Image>().color.r, loadingScreenImage.GetComponent<Image>().color.g,
                                                    loadingScreenImage.GetComponent<Image>().color.b, 0f);
        loadingScreenImage.SetActive(true);
        StartCoroutine(FadeTo(loadingScreenImage, 1f, timeToFadeIn, scene));
        SetProgress(0f);
    }
    public void Show(string scene)
    {
        print("Show");
        loadingScreenImage.GetComponent<Image>().color = new Color(loadingScreenImage.GetComponent<Image>().color.r, loadingScreenImage.GetComponent<Image>().color.g,
                                                    loadingScreenImage.GetComponent<Image>().color.b, 0f);
        loadingScreenImage.SetActive(true);
        StartCoroutine(FadeTo(loadingScreenImage, 1f, timeToFadeIn, scene));
        SetProgress(0f);
    }

    /// <summary>
    /// Lerps the image alpha to aValue over timeToMove seconds of scaled time, then loads the
    /// scene. For example, 0.5 s at 60 fps adds about 0.033 to t per frame, so the fade takes about
    /// 30 frames, and Lerp clamps t at 1 so the last step lands on aValue.
    /// </summary>
    private IEnumerator FadeTo(GameObject go, float aValue, float timeToMove, string scene)
    {
        // get alpha
        float alpha = go.GetComponent<Image>().color.a;
        Color tempColor = go.GetComponent<Image>().color;

        if (timeToMove <= 0)
        {
            // Avoids dividing by zero; a zero duration finishes in a single frame.
            timeToMove = 0.01f;
        }

        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime / timeToMove;
            Color newColor = new Color(tempColor.r, tempColor.g, tempColor.b, Mathf.Lerp(alpha, aValue, t));

            if (go.GetComponent<Image>() != null)
            {
                go.GetComponent<Image>().color = newColor;
            }
            yield return null;
        }

        //Ensures that the target alpha is reached regardless of deltaTime issues.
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

        // Holding activation back keeps the new scene from replacing the current one until Update
        // allows it. isLoading is set last, so Update only starts polling once the operation
        // exists.
        currentLoadingOperation = SceneManager.LoadSceneAsync(scene);
        if (currentLoadingOperation != null) currentLoadingOperation.allowSceneActivation = false;
        isLoading = true;
    }

    private IEnumerator FadeTo(GameObject go, float aValue, float timeToMove, int scene)
    {
        // get alpha
        float alpha = go.GetComponent<Image>().color.a;
        Color tempColor = go.GetComponent<Image>().color;

        if (timeToMove <= 0)
        {
            timeToMove = 0.01f;
        }

        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime / timeToMove;
            Color newColor = new Color(tempColor.r, tempColor.g, tempColor.b, Mathf.Lerp(alpha, aValue, t));

            if (go.GetComponent<Image>() != null)
            {
                go.GetComponent<Image>().color = newColor;
            }
            yield return null;
        }

        //Ensures that the target alpha is reached regardless of deltaTime issues.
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
        
        // A negative index is only logged; the load is still attempted.
        if (scene < 0)
        {
            print("Scene not found in build settings");
        }
        
        currentLoadingOperation = SceneManager.LoadSceneAsync(scene);
        if (currentLoadingOperation != null) currentLoadingOperation.allowSceneActivation = false;
        isLoading = true;
    }

    /// <summary>
    /// Resets everything Update reads, so the next Show starts with a fresh timer and no old
    /// operation.
    /// </summary>
    public void Hide()
    {
        loadingScreenImage.SetActive(false);
        currentLoadingOperation = null;
        isLoading = false;
        timeElapsed = 0;
    }
}
