/*
 * Singleton that maps set ids to artist names from a serialized array; the lookup is built in
 * Awake, so GetSetArtistName can be used only after that.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PogsArtistData : MonoBehaviour
{
    [Serializable]
    public struct SetArtistData
    {
        public string SetId;
        public string ArtistName;
    }

    public static PogsArtistData Instance;

    [SerializeField]
    private SetArtistData[] setArtistData;

    private Dictionary<string, SetArtistData> setArtistDataLookup;

    public string SetArtistDescription = "by {0}";

    private void Awake()
    {
        Instance = this;

        ParseSetArtistData();
    }

    private void ParseSetArtistData()
    {
        setArtistDataLookup = new Dictionary<string, SetArtistData>();
        foreach (SetArtistData data in setArtistData)
        {
            // Dictionary.Add throws ArgumentException when a SetId appears twice in the array.
            setArtistDataLookup.Add(data.SetId, data);
        }
    }

    public string GetSetArtistName(string setId)
    {
        // An unknown set id gives an empty string rather than throwing.
        if (!setArtistDataLookup.ContainsKey(setId))
        {
            return string.Empty;
        }
        return setArtistDataLookup[setId].ArtistName;
    }
}
