/*
 * Plays a named sound through PogsManager's networked path when this collider is hit hard enough,
 * ignoring hits from one optional tag and doing nothing until both managers exist.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(Collider))]
public class CollisionSound : MonoBehaviour
{
    public string SoundName;

    public bool HasExcludedTag;
    public string ExcludedTag;

    public float MinSqrImpulseMagnitude = .05f;

    void OnCollisionEnter(Collision collision)
    {
        if (SoundManager.Instance == null || PogsManager.Instance == null) return;
        if (HasExcludedTag && collision.gameObject.CompareTag(ExcludedTag)) return;
        if(collision.impulse.sqrMagnitude > MinSqrImpulseMagnitude)
        {
            PogsManager.Instance.PlayNetworkedSound(SoundName);
        }
    }
}
