using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The darkened screen edges shown during camera transitions.
/// </summary>
public class Vignette : MonoBehaviour
{
    public Image Image;

    /// <summary>
    /// Sets the image's alpha to the curve at time, keeping its colour.
    /// </summary>
    public void UpdateAlpha(float time, AnimationCurve curve)
    {
        Color color = Image.color;
        color.a = curve.Evaluate(time);
        Image.color = color;
    }
}
