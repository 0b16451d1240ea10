/*
 * Serializable set record with a tier, slammer and bundle ids, and a list of pog strings.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct SetData {
    public string Id;
    public string Name;
    public string SlammerId;
    public string BundleId;
    public int Tier;
    /// <summary>
    /// A list is a reference type, so copies of this struct share one list.
    /// </summary>
    public List<string> Pogs;
}
