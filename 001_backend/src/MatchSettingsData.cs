/*
 * Holds scene-set match settings as a singleton and marks the first flipped pog location in the
 * editor.
 */
using UnityEngine;

public class MatchSettingsData : MonoBehaviour {
    public static MatchSettingsData Instance;
    public PogsManager.MatchSettings[] Settings;
    void Awake()
    {
        Instance = this;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawCube(Settings[0].FlippedPogsLocations[0], Vector3.one) ;
    }
}
