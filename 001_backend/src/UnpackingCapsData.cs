using System;
using UnityEngine;

/// <summary>
/// The caps shown when a pack opens: each cap's object and the glow of its rarity.
/// </summary>
public class UnpackingCapsData : MonoBehaviour
{
    [Serializable]
    public class CapObjs
    {
        public GameObject CapObject;
        public GameObject FXObject;
    }

    public CapObjs[] CapObjects;

    /// <summary>
    /// Turns the caps to face the main camera, as a canvas faces it: their forward axis points away
    /// from it.
    /// </summary>
    public void SetAim()
    {
        transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Vector3.up);
    }
}
