using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class CoroutineUtil
{
    /// <summary>
    /// Uses unscaled time, so it still finishes when Time.timeScale is 0. A zero or negative time
    /// ends without yielding.
    /// </summary>
    public static IEnumerator WaitForUnscaledSeconds(float time)
    {
        float endTime = Time.unscaledTime + time;
        while (Time.unscaledTime < endTime)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Contiunes after certain time regardless of a predicate. use when a method returns true
    /// on a later frame due sometimes having to show and animate new things in
    /// </summary>
    /// <param name="time">Time to wait before stopping</param>
    /// <param name="predicate">Check this function every frame, break if it returns true</param>
    public static IEnumerator WaitTimeOrUntil(float time, Func<bool> predicate)
    {
        float limitTime = Time.unscaledTime + time;
        // The predicate is checked before the time, so it is always called at least once.
        while (!predicate() && Time.unscaledTime < limitTime)
        {
            yield return null;
        }
    }

    public static IEnumerator CrossFadeImageColor(Image image, Color targetColor, float duration)
    {
        if (image.color == targetColor)
            yield break;

        if (duration <= 0)
        {
            image.color = targetColor;
            yield break;
        }

        float t = 0;
        Color startColor = image.color;
        // This uses scaled deltaTime, unlike the waits above, so the fade stalls while timeScale
        // is 0.
        while (t < duration)
        {
            image.color = Color.Lerp(startColor, targetColor, t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        image.color = targetColor;
    }
}
