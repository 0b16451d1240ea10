/*
 * Branches the tutorial Animator on the current user's slammer by firing one of three triggers
 * through TutorialManager. OnStateEnter and OnStateUpdate run the same check, and isTriggered
 * makes OnStateUpdate retry every frame until some trigger has fired.
 */
using UnityEngine;
using backend;

public class GetCurrentSlammer : StateMachineBehaviour 
{
	public string SlammerToCheck;
	public string OnNullTrigger;
	public string OnEqualTrigger;
	public string OnNotEqualTrigger;

	/// <summary>
	/// Nothing shown sets this back to false, so once it is true OnStateUpdate does nothing for
	/// this behaviour instance, while OnStateEnter does not check it.
	/// </summary>
	private bool isTriggered;

	override public void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		if( UserManager.Instance == null || UserManager.Instance.User == null )
		{
			TutorialManager.Instance.TriggerEvent( OnNullTrigger );
			isTriggered = true;
			return;
		}

		// The IDs are compared as text: an ID of 7 matches "7" but not "07".
		string userSlammerID = UserManager.Instance.User.SlammerID.ToString();

		// If the trigger for the matching case is empty, nothing fires and isTriggered stays
		// false, so the check repeats on the next update.
		if( userSlammerID == SlammerToCheck && !string.IsNullOrEmpty(OnEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnEqualTrigger );
			isTriggered = true;
		}
		else if( userSlammerID != SlammerToCheck && !string.IsNullOrEmpty(OnNotEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnNotEqualTrigger );
			isTriggered = true;
		}
	}

	override public void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( isTriggered )
			return;

		if( UserManager.Instance == null || UserManager.Instance.User == null )
		{
			TutorialManager.Instance.TriggerEvent( OnNullTrigger );
			isTriggered = true;
			return;
		}
		
		string userSlammerID = UserManager.Instance.User.SlammerID.ToString();
		
		if( userSlammerID == SlammerToCheck && !string.IsNullOrEmpty(OnEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnEqualTrigger );
			isTriggered = true;
		}
		else if( userSlammerID != SlammerToCheck && !string.IsNullOrEmpty(OnNotEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnNotEqualTrigger );
			isTriggered = true;
		}
	}
}
