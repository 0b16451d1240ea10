/*
 * Serializable player record with identity, progression and a pog collection. PopulateDataFromUser
 * copies a backend user's fields into it, turning numeric IDs into strings, and adds each cap to
 * the collection.
 */
using System;

[Serializable]
public class PogPlayer
{
    public PogsCollection Pogs;

    public string Id;
    public string SlammerId;
    public string DisplayName;
    public string FacebookID;
    public int Level;
    public int Tier;
    public bool IsAI;
    
    public PogPlayer()
    {
        Pogs = new PogsCollection();
    }

    public void PopulateDataFromUser(backend.User user)
    {
        Id = user.PlayerID;
        SlammerId = user.SlammerID.ToString();
        DisplayName = user.DisplayName;
        FacebookID = user.FacebookID;
        Level = user.Level;
        Tier = user.Tier;

        foreach (backend.Cap cap in user.Caps.Values)
        {
            // Adds to whatever the collection already holds, keyed by the cap ID as a string, with
            // the cap's amount.
            Pogs.AddPog(cap.CapID.ToString(), cap.Amount);
        }
    }
}
