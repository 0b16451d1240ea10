/*
 * Serializable inventory of pogs held as id and count pairs, with one entry per id. Totals and
 * weighted random picks walk the list in order. The rarity-filtered versions look up each id's
 * rarity in PogsDatabase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PogsCollection
{
    [Serializable]
    public class PogInfo
    {
        public string Id;
        public int Count;

        public PogInfo(string id, int count)
        {
            Id = id;
            Count = count;
        }
    }

    List<PogInfo> Collection;

    public PogsCollection()
    {
        Collection = new List<PogInfo>();
    }

    public int PogsCount
    {
        get
        {
            int count = 0;
            foreach (PogInfo info in Collection)
            {
                count += info.Count;
            }
            return count;
        }
    }

    public int CountPogs(int rarity)
    {
        int count = 0;
        foreach (PogInfo info in Collection)
        {
            if (PogsDatabase.Instance.PogDataLookup[info.Id].Rarity == rarity)
            {
                count += info.Count;
            }
        }
        return count;
    }

    /// <summary>
    /// Adds to the existing entry for the id when there is one, so each id appears only once in
    /// Collection.
    /// </summary>
    public void AddPog(string pogId, int count = 1)
    {
        PogInfo info = GetPogInfo(pogId);
        if (info != null)
        {
            info.Count += count;
        }
        else
        {
            Collection.Add(new PogInfo(pogId, count));
        }
    }

    /// <summary>
    /// When count is at least the held amount, the entry is removed instead of being left at zero
    /// or below; holding 3 and removing 5 removes the entry.
    /// </summary>
    public void RemovePogs(string pogId, int count)
    {
        PogInfo info = GetPogInfo(pogId);
        if (info.Count > count)
        {
            info.Count -= count;
        }
        else
        {
            Collection.Remove(info);
        }
    }

    public PogInfo GetPogInfo(string pogId)
    {
        return Collection.Find(info => info.Id == pogId);
    }

    /// <summary>
    /// Picks an id weighted by its count, and returns null when the collection is empty.
    /// Random.Range with int bounds excludes the maximum, so the roll is 1..total. With A held 2
    /// times and B held 3 times, rolls 1 and 2 return A and rolls 3 to 5 return B.
    /// </summary>
    public string GetRandomPog()
    {
        int totalCount = this.PogsCount;
        if (totalCount == 0)
        {
            return null;
        }

        int randomResult = UnityEngine.Random.Range(1, totalCount + 1);
        int count = 0;
        foreach (PogInfo info in Collection)
        {
            count += info.Count;
            if (count >= randomResult)
            {
                return info.Id;
            }
        }
        return null;
    }

    /// <summary>
    /// Same weighted pick restricted to one rarity; entries of other rarities are skipped and add
    /// nothing to the running count.
    /// </summary>
    public string GetRandomPog(int rarity)
    {
        int totalCount = this.CountPogs(rarity);
        if (totalCount == 0)
        {
            return null;
        }

        int randomResult = UnityEngine.Random.Range(1, totalCount + 1);
        int count = 0;
        foreach (PogInfo info in Collection)
        {
            if (PogsDatabase.Instance.PogDataLookup[info.Id].Rarity != rarity)
            {
                continue;
            }
            count += info.Count;

            if (count >= randomResult)
            {
                return info.Id;
            }
        }
        return null;
    }
}
