/*
 * Animates one UI image's alpha to 1 or 0 after a delay. Each call stops any fade still running,
 * so the latest call wins, and the new fade starts from the image's current alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a full-screen image: FadeIn covers the screen, FadeOut clears it.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public Image FadeImage;

    public void FadeIn(float delay, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(FadeTo(1f, delay, duration));
    }

    public void FadeOut(float delay, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(FadeTo(0f, delay, duration));
    }

    private IEnumerator FadeTo(float alpha, float delay, float duration)
    {
        yield return new WaitForSeconds(delay);

        Color color = FadeImage.color;
        float startAlpha = color.a;
        float t = 0f;
        while (t < 1f)
        {
            // A duration of zero or less makes t 1 at once, so the target alpha is set in one
            // frame. Lerp clamps t, so passing 1 on the last frame still lands on the target.
            t = duration > 0f ? t + Time.deltaTime / duration : 1f;
            color.a = Mathf.Lerp(startAlpha, alpha, t);
            FadeImage.color = color;
            yield return null;
        }
    }
}
