using UnityEngine;

/// <summary>
/// Random offsets for animations: symmetric ranges around zero and smooth Perlin wobbles.
/// </summary>
public static class Rnd
{
    /// <summary>
    /// A random value in [-power, power].
    /// </summary>
    public static float Range(float power)
    {
        return Random.Range(-power, power);
    }

    public static float Range(float min, float max)
    {
        return Random.Range(min, max);
    }

    /// <summary>
    /// A vector whose three components are each a random value in [-power, power].
    /// </summary>
    public static Vector3 V3RndPow(float power)
    {
        return new Vector3(Range(power), Range(power), Range(power));
    }

    /// <summary>
    /// A value in [-power, power] that changes smoothly with time. Callers use a different offset
    /// per axis (0, 0.3, 0.6) so that the axes do not move together.
    /// </summary>
    public static float PerlinNoiseRange(float time, float offset, float power)
    {
        return (Mathf.PerlinNoise(time, offset) * 2f - 1f) * power;
    }
}
