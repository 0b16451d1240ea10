/*
 * Serializable slammer record with art, prefab and effect references, a bonus multiplier and an
 * array of taunt strings.
 */
using UnityEngine;

[System.Serializable]
public struct SlammerData {
    public string Id;
    public string Name;
    public string Set;
    public string Artwork;
    public string Effect;
    public string NormalMap;
    public string Prefab;
    public float BonusMultiplier;
    public string[] Taunts;
}
