/*
 * Shows matchmaking status as a line of activity text above the remaining seconds. Each frame it
 * reads MatchFinder's activity first and SpaceController's only when MatchFinder is idle. Closing
 * the popup, including through CancelButton, also cancels SpaceController's activity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SearchPlayerPopup : BasePopup {
	public Text			StatusText;
	public Button		CancelButton;
	
	public string		LoadingText			= "Loading";
	public string		FindMatchText		= "Finding Match";
	public string		WaitForPlayerText	= "Waiting for Opponent";
	public string		WaitForHostText		= "Joining Game";
	public string		StartingGameText	= "Starting Game";
	public string		ListMatchText		= "Retrieving Match List";
	public string		JoinMatchText		= "Joining Match";
	public string		CreateMatchText		= "Creating Match";
	public string		ReconnectText		= "Reconnecting Match";

	public override void Start () {
		base.Start();
		
		setupOnClickEventforButton("CancelButton", ClosePopup);
	}

	public override void ClosePopup() {
		base.ClosePopup ();
		SpaceController.Instance.CancelActivity();
	}
	
	void Update() {
		// MatchFinder takes priority. When both are idle, the text keeps whatever it last showed.
		if(MatchFinder.Instance.CurrentActivity != MatchFinder.Activity.None) {
			// For example, FindMatch with 11.6 s left shows "Finding Match" and "[12]" on the next
			// line.
			StatusText.text = string.Format("{0}\n[{1}]", GetActivityText(MatchFinder.Instance.CurrentActivity),
				                                Mathf.RoundToInt(MatchFinder.Instance.SecondsUntilTimeout));
		} else if (SpaceController.Instance.CurrentActivity != SpaceController.Activity.None) {
			StatusText.text = string.Format("{0}\n[{1}]", GetActivityText(SpaceController.Instance.CurrentActivity),
				                                Mathf.RoundToInt(SpaceController.Instance.SecondsUntilTimeout));
		}
	}

	/// <summary>
	/// Maps each activity to its configurable string. None gives "..." and any unlisted value gives
	/// null.
	/// </summary>
	string GetActivityText(SpaceController.Activity activity) {
		switch(activity) {
		case SpaceController.Activity.None:				return "...";
		case SpaceController.Activity.Loading:			return LoadingText;
		case SpaceController.Activity.FindMatch:		return FindMatchText;
		case SpaceController.Activity.WaitForPlayer:	return WaitForPlayerText;
		case SpaceController.Activity.WaitForHost:		return WaitForHostText;
		case SpaceController.Activity.StartingGame:		return StartingGameText;
		case SpaceController.Activity.Reconnect:		return ReconnectText;
		default:										return null;
		}
	}

	/// <summary>
	/// Does the same for MatchFinder's activities; FindMatch shares FindMatchText with the other
	/// overload.
	/// </summary>
	string GetActivityText(MatchFinder.Activity activity) {
		switch(activity) {
		case MatchFinder.Activity.None:					return "...";
		case MatchFinder.Activity.ListMatch:			return ListMatchText;
		case MatchFinder.Activity.JoinMatch:			return JoinMatchText;
		case MatchFinder.Activity.CreateMatch:			return CreateMatchText;
		case MatchFinder.Activity.FindMatch:			return FindMatchText;
		default:										return null;
		}
	}
}
