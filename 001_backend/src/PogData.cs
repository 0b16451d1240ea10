/*
 * Serializable record of one pog's identity, art references and integer values for rarity, coins,
 * experience, buying, selling and cost tier.
 */
using UnityEngine;

[System.Serializable]
public struct PogData
{
    public string Id;
    public string Name;
    public string Set;
    public string Artwork;
    public string Effect;
    public int Number;
    public int Rarity;
    public int CoinValue;
    public int ExpValue;
    public int BuyValue;
    public int SellValue;
    public int CostTier;
}
