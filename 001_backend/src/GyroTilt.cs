/*
 * Tilts a transform from device rotation rate, and is meant to be called once per frame per
 * transform. Each call adds the scaled rate to stored pitch, yaw and roll offsets and clamps each
 * to its range. The offsets are then eased from the previous offset with Slerp and multiplied onto
 * the transform's current rotation. The offsets live in the instance, so each transform needs its
 * own GyroTilt.
 */
using UnityEngine;

public class GyroTilt
{
    private const float SENSITIVITY = 2.0f; // adjust here to taste (must be positive)
    private const float DAMPING = 2.0f;

    public float MinYaw = -5f;
    public float MaxYaw = 5f;
    public float MinPitch = -3f;
    public float MaxPitch = 15;
    public float MinRoll = -5f;
    public float MaxRoll = 5f;

    Quaternion previousOffset;
    float currentPitchOffset;
    float currentYawOffset;
    float currentRollOffset;

    public void ApplyTiltToTransform(Transform transform, bool resetTilt = false)
    {
        Vector3 v3Tilt = DeviceRotation.Rate();
        // Pitch and yaw are inverted, while roll keeps the sign of the rate.
        float delatPitchOffset = v3Tilt.x * -SENSITIVITY;
        float deltaYawOffset = v3Tilt.y * -SENSITIVITY;
        float deltaRollOffset = v3Tilt.z * SENSITIVITY;
        currentPitchOffset = ClampRotationAngle(currentPitchOffset + delatPitchOffset, MinPitch, MaxPitch);
        currentYawOffset = ClampRotationAngle(currentYawOffset + deltaYawOffset, MinYaw, MaxYaw);
        currentRollOffset = ClampRotationAngle(currentRollOffset + deltaRollOffset, MinRoll, MaxRoll);

        // The reset happens after the accumulation, so the offsets become zero while the Slerp
        // still eases toward no tilt.
        if (resetTilt)
        {
            currentPitchOffset = 0;
            currentYawOffset = 0;
            currentRollOffset = 0;
        }

        Quaternion offset = Quaternion.Euler(currentPitchOffset, currentYawOffset, currentRollOffset);
        // interpolate between the previous rotation offset and new rotation offset - this prevents jerks
        offset = Quaternion.Slerp(previousOffset, offset, Time.deltaTime * DAMPING);
        // Finally apply new rotation offset
        Quaternion newRotation = transform.rotation;
        // Multiplying on the right applies the offset in the transform's local axes.
        newRotation *= offset;
        transform.rotation = newRotation;
        previousOffset = offset; // store this new offset for next time.
    }

    private float ClampRotationAngle(float angle, float min, float max)
    {
        // Maps angles above 180 into the negative range before clamping. For example, 350 becomes
        // -10.
        if (angle > 180)
        {
            angle -= 360;
        }
        return Mathf.Clamp(angle, min, max);
    }
}
