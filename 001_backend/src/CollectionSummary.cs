/*
 * Shows how many caps the user owns for each rarity, with the total count and total value. Text
 * and icon array index i stands for rarity i + 1, so both arrays must be at least as long as
 * PogsCountByRarity.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using backend;

public class CollectionSummary : MonoBehaviour
{
	public Text TotalNumberOfPogs;

	public Text TotalValueOfPogs;

	public Text[] PogsCountByRarity;

	public Image[] PogsIconByRarity;

	public void UpdateDisplay()
	{
		// Does nothing while no user manager exists.
		if (!UserManager.Instance)
		{
			return;
		}
		int totalCaps = 0;
		for (int i = 0; i < this.PogsCountByRarity.Length; i++)
		{
			int amountOfCapsByRarity = UserManager.Instance.User.GetAmountOfCapsByRarity(i + 1);
			this.PogsCountByRarity[i].text = amountOfCapsByRarity.ToString();
			this.PogsIconByRarity[i].color = PogsDatabase.Instance.GetColorFromRarity(i + 1);
			totalCaps += amountOfCapsByRarity;
		}
		this.TotalNumberOfPogs.text = totalCaps.ToString();
		this.TotalValueOfPogs.text = CollectionSummary.GetTotalPogsValue().ToString();
	}

	/// <summary>
	/// Adds GetPogValue once for each key in the user's Caps, whatever is stored under that key.
	/// </summary>
	public static int GetTotalPogsValue()
	{
		int totalValue = 0;
		foreach (KeyValuePair<string, Cap> keyValuePair in UserManager.Instance.User.Caps)
		{
			totalValue += PogsDatabase.Instance.GetPogValue(keyValuePair.Key);
		}
		return totalValue;
	}
}
