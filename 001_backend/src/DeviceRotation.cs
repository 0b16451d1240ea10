using UnityEngine;

/// <summary>
/// The device's gyroscope.
/// </summary>
public static class DeviceRotation
{
    /// <summary>
    /// The rotation rate around each axis; the gyroscope is switched on at the first call. Zero
    /// without a gyroscope.
    /// </summary>
    public static Vector3 Rate()
    {
        Input.gyro.enabled = true;
        return Input.gyro.rotationRate;
    }
}
