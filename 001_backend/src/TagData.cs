/*
 * Serializable pairing of one tag with a list of pog strings.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct TagData {
    public string Tag;
    public List<string> Pogs;
}
