using UnityEngine;

/// <summary>
/// The default face of a player who has no profile picture: FaceSprite with FaceMaterial, tinted
/// with a colour made from the user id, so one player always gets the same face colour.
/// </summary>
public class ProfilePicFactory : MonoBehaviour
{
    public static ProfilePicFactory Instance;

    public Sprite FaceSprite;
    public Material FaceMaterial;

    void Awake()
    {
        Instance = this;
    }

    public Color CreateRandomColor(string userId)
    {
        int[] setup = GenertateProfilePicSetup(userId);

        return new Color32((byte)setup[0], (byte)setup[1], (byte)setup[2], (byte)setup[3]);
    }

    /// <summary>
    /// The face tint as RGBA values from 0 to 255, always opaque. The colour comes from an FNV-1a
    /// hash of the id, because string.GetHashCode changes from one run to the next.
    /// </summary>
    public int[] GenertateProfilePicSetup(string userId)
    {
        uint hash = 2166136261;
        foreach (char c in userId ?? string.Empty)
        {
            hash = unchecked((hash ^ c) * 16777619);
        }

        return new int[] { (int)(hash & 0xFF), (int)((hash >> 8) & 0xFF), (int)((hash >> 16) & 0xFF), 255 };
    }
}
