/*
 * Shows a leaderboard popup by requesting a named board from the user object and cloning a
 * template row for each leader it returns. If the player is not among the leaders, a bottom panel
 * shows the player's own row taken from a separate player list. Only the global board button stays
 * visible, and a waitForSetup flag blocks new tab requests until a board has finished drawing or
 * an error arrives. Closing the popup records how many seconds it was open.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using backend;

public class LeaderBoardPopup : BasePopup
{
	private enum LeaderBoardName { global, region, friend };
	[SerializeField] private RectTransform leaderboardPlayerObject;
	[SerializeField] private RectTransform bottomPanelPlayerObject;
	[SerializeField] private RectTransform bottomPanel;

	/// <summary>
	/// Clones made for the board now shown; they are destroyed and the list is cleared before the
	/// next board is drawn.
	/// </summary>
	List<RectTransform> spawnedItems = new List<RectTransform>();
	DateTime currentDateTime;
	bool waitForSetup;
	/// <summary>
	/// Holds this GameObject until OnDestroy clears it, so a leaderboard reply that arrives after
	/// the popup is gone starts no coroutine.
	/// </summary>
	GameObject stillAlive;

	void Awake()
	{
		stillAlive = gameObject;
	}

	public override void Start()
	{
		base.Start();
		currentDateTime = DateTime.UtcNow;
		hideUnuseButton();
		setupRank(LeaderBoardName.global);
	}

	public override void SetupButtons()
	{
		base.SetupButtons();
		setupOnClickEventforButton("GlobalButton", handleGlobalButton);
		setupOnClickEventforButton("RegionButton", handleRegionButton);
		setupOnClickEventforButton("FriendButton", handleFriendButton);
		setupOnClickEventforButton("CloseButton", ClosePopup);
	}

	public override void ClosePopup()
	{
		base.ClosePopup();
		// Seconds since Start; Convert.ToInt64 rounds to the nearest whole number, so 12.6 s is
		// recorded as 13.
		double deltaTime = (DateTime.UtcNow - currentDateTime).TotalSeconds;
		ATManager.Instance.RecordLeaderboardViewed(Convert.ToInt64(deltaTime));
	}

	void hideUnuseButton()
	{
		// Only the global board can be chosen; these two buttons are hidden at Start.
		popupButtons["RegionButton"].gameObject.SetActive(false);
		popupButtons["FriendButton"].gameObject.SetActive(false);
	}

	void handleGlobalButton()
	{
		// Start draws the global board without setting this flag, so the first tab click is
		// accepted even while that first load is still running.
		if (!waitForSetup)
		{
			setupRank(LeaderBoardName.global);
		}
		waitForSetup = true;
	}

	void handleRegionButton()
	{
		if (!waitForSetup)
		{
			setupRank(LeaderBoardName.region);
		}
		waitForSetup = true;
	}

	void handleFriendButton()
	{
		if (!waitForSetup)
		{
			setupRank(LeaderBoardName.friend);
		}
		waitForSetup = true;
	}

	void setupRank(LeaderBoardName leaderBoardName)
	{
		UserManager.Instance.User.GetLeaderboard(leaderBoardName.ToString(), (RankMember rank) => {
			if (!stillAlive)
			{
				return;
			}
			StartCoroutine(setRankMember(rank));
		}, displayError);
	}

	IEnumerator setRankMember(RankMember rankMember)
	{
		// Polls every 0.5 s until both lists on the reply are filled.
		while (rankMember.Leaders == null || rankMember.Player == null)
		{
			yield return new WaitForSeconds(0.5f);
		}

		//clear game object
		if (spawnedItems.Count != 0)
		{
			foreach (var item in spawnedItems)
			{
				if (item != null)
				{
					Destroy(item.gameObject);
				}
			}
			spawnedItems.Clear();
		}

		bool isUserInLeaderGroup = false;
		for (int i = 0; i < rankMember.Leaders.Count; i++)
		{
			setupRankMember(rankMember.Leaders[i], leaderboardPlayerObject);
			if(rankMember.Leaders[i].PlayerID == UserManager.Instance.User.PlayerID){
				isUserInLeaderGroup = true;
			}
		}
		// The template row is hidden after cloning, so only the clones show.
		disableOrignalPlayerObject(leaderboardPlayerObject);
		// The bottom panel appears only when the player is not among the leaders and the player
		// list has entries.
		if (!isUserInLeaderGroup && rankMember.Player.Count != 0)
		{
			setupBottomPanel(rankMember.Player);
		}
		// The flag stays set for 1 s after drawing, which keeps blocking tab clicks for that long.
		yield return new WaitForSeconds(1f);
		waitForSetup = false;
		yield return 0;
	}

	void setupBottomPanel(List<PlayerRank> playerMember){
		bottomPanel.gameObject.SetActive(true);
		for (int i = 0; i < playerMember.Count; i++)
		{
		// Only the entry whose PlayerID matches the current user is cloned into the bottom panel.
		if(playerMember[i].PlayerID == UserManager.Instance.User.PlayerID){
			setupRankMember(playerMember[i], bottomPanelPlayerObject, true);
			break;
			}
		}
		disableOrignalPlayerObject(bottomPanelPlayerObject);
	}

	void displayError()
	{
		Debug.Log("<color=red>Something is wrong in leaderBoardPopup</color>");
		waitForSetup = false;
	}

	void setupRankMember(PlayerRank player, RectTransform referenceObject, bool isBottomPanel = false)
	{
		// The template is activated first so that the clone starts out active.
		referenceObject.gameObject.SetActive(true);
		// Bottom panel clones are placed at the template's world position with no rotation; list
		// clones are plain copies of the template.
		RectTransform clone = !isBottomPanel ? Instantiate(referenceObject) : Instantiate(referenceObject, referenceObject.position, Quaternion.identity) as RectTransform;
		clone.SetParent(referenceObject.parent);
		clone.localScale = Vector3.one;
		// For example, a player ranked 3 gives a clone named Rank_3.
		clone.name = "Rank_" + player.RankNumber;
		LeaderBoardItem leaderBoardItem = clone.GetComponent<LeaderBoardItem>();
		leaderBoardItem.Init(player);
		spawnedItems.Add(clone);
	}

	void disableOrignalPlayerObject(RectTransform referenceObject)
	{
		referenceObject.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		// Clearing the reference makes any late leaderboard reply return early, and stopping
		// coroutines ends a draw that is still in progress.
		stillAlive = null;
		StopAllCoroutines();
	}
}
