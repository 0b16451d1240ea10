/*
 * Shows one match type's entry fee, name and required pogs by rarity, and lets the player start
 * matchmaking. SetStreetInfo fills the view, and Play closes the popup before asking
 * SpaceController for a match of the stored MatchType.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DetailStreetViewPopup : BasePopup
{

	public  Text EntryFeeText;
	public Text StreetNameText;
	public Button PlayButton;

	public RarityDisplay[] RarityDisplays;


	public string MatchType { get; private set; }
	private MultiplayerStackData.MatchData matchData;


	public override void Start ()
	{
		base.Start ();

		setupOnClickEventforButton ("PlayButton", OnPlay);
		setupOnClickEventforButton ("CloseButton", ClosePopup);
	}

	public void SetStreetInfo(string matchType)
	{
		// Unknown match types fall back to the default match id, so MatchType may differ from the
		// argument.
		if(!MultiplayerStackData.Instance.AvailableMatches.ContainsKey(matchType))matchType = MultiplayerStackData.Instance.GetDefaultMatchId();

		this.matchData = MultiplayerStackData.Instance.AvailableMatches[matchType];
		EntryFeeText.text = matchData.EntryFee.ToString();
		StreetNameText.text = matchData.Id ;
		MatchType = matchType;
		StreetNameText.text = matchData.Name ;
		// Play availability is evaluated once here and is not refreshed while the popup stays
		// open.
		PlayButton.interactable = CanPlay ();

		foreach (RarityDisplay rarityDisplay in RarityDisplays) 
		{
			rarityDisplay.Icon.gameObject.SetActive (false);
		}

		// Non-zero requirements fill display slots in order without gaps. For example, counts [0,
		// 2, 1] show the second entry in slot 0 and the third in slot 1; there must be at least as
		// many slots as non-zero entries.
		int idx = 0;
		for (int i = 0; i < matchData.PogsNeeded.Length; i++) 
		{
			if (matchData.PogsNeeded [i].Count == 0)
				continue;

			RarityDisplays [idx].Icon.gameObject.SetActive (true);
			RarityDisplays [idx].Icon.color = GetColorFromRarity ( matchData.PogsNeeded [i].Rarity );
			RarityDisplays [idx].Amount.text = matchData.PogsNeeded [i].Count.ToString ();
			idx++;
		}
	}

	private Color GetColorFromRarity(int rarity) 
	{
		return PogsDatabase.Instance.GetColorFromRarity (rarity);
	}

	private void OnPlay()
	{
		ClosePopup ();
		SpaceController.Instance.FindMatch(MatchType, backend.PVPController.Region);
	}

	private bool CanPlay()
	{
		var user = backend.UserManager.Instance.User;
		return (user.Coins >= matchData.EntryFee) && MultiplayerStackData.Instance.HasRequiredPogForMatch (user, matchData.Id, false, out _);
	}

	[Serializable]
	public struct RarityDisplay
	{
		public Image Icon;
		public Text Amount;
	}
}
