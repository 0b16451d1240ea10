using UnityEngine;

/// <summary>
/// The idle float of a zoomed-in cap: a slow wobble about each axis that grows with the zoom.
/// </summary>
public struct CapFloat
{
    private const float Speed = 0.5f;
    private const float Power = 12f;

    public Quaternion Rotation;

    /// <summary>
    /// t is the zoom, 0 (no wobble) to 1 (full wobble).
    /// </summary>
    public void Update(float t)
    {
        float time = Time.time * Speed;
        Rotation = Quaternion.Euler(Rnd.PerlinNoiseRange(time, 0f, Power * t),
            Rnd.PerlinNoiseRange(time, 0.3f, Power * t),
            Rnd.PerlinNoiseRange(time, 0.6f, Power * t));
    }
}
