using UnityEngine;

/// <summary>
/// The idle float of a zoomed-in slammer: a slow wobble about each axis that grows with the zoom,
/// wider than a cap's about the vertical axis.
/// </summary>
public struct SlammerFloat
{
    private const float Speed = 0.4f;
    private const float Power = 10f;
    private const float YawPower = 25f;

    public Quaternion Rotation;

    /// <summary>
    /// t is the zoom, 0 (no wobble) to 1 (full wobble).
    /// </summary>
    public void Update(float t)
    {
        float time = Time.time * Speed;
        Rotation = Quaternion.Euler(Rnd.PerlinNoiseRange(time, 0f, Power * t),
            Rnd.PerlinNoiseRange(time, 0.3f, YawPower * t),
            Rnd.PerlinNoiseRange(time, 0.6f, Power * t));
    }
}
