/*
 * Branches the tutorial Animator on how the current user's level compares with LevelToCheck,
 * firing at most one trigger per check through TutorialManager. OnStateEnter checks once.
 * OnStateUpdate repeats the check every frame until a trigger has fired, guarded by isTriggered,
 * which nothing shown sets back to false.
 */
using UnityEngine;
using backend;

public class GetPlayerLevel : StateMachineBehaviour 
{
	public int LevelToCheck;
	public string OnNullTrigger;
	public string OnEqualTrigger;
	public string OnNotEqualTrigger;
	public string OnGraterThanTrigger;
	public string OnLessThanTrigger;
	public string OnGraterThanOrEqualTrigger;
	public string OnLessThanOrEqualTrigger;

	private bool isTriggered;

	override public void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		// On entry, a missing UserManager or user counts as level 0 instead of firing OnNullTrigger.
		// Only OnStateUpdate fires OnNullTrigger.
		int level = UserManager.Instance && UserManager.Instance.User != null ? UserManager.Instance.User.Level : 0;
		
		// The first branch whose condition holds and whose trigger is non-empty wins. Because ==
		// and != together cover every level, the ordered comparisons below are reached only when
		// the trigger for that case is empty. Example: with LevelToCheck 5 and level 7, an empty
		// OnNotEqualTrigger and a set OnGraterThanTrigger fire OnGraterThanTrigger, while a set
		// OnNotEqualTrigger would fire instead.
		if( level == LevelToCheck && !string.IsNullOrEmpty(OnEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnEqualTrigger );
			isTriggered = true;
		}
		else if( level != LevelToCheck && !string.IsNullOrEmpty(OnNotEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnNotEqualTrigger );
			isTriggered = true;
		}
		else if( level > LevelToCheck && !string.IsNullOrEmpty(OnGraterThanTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnGraterThanTrigger );
			isTriggered = true;
		}
		else if( level < LevelToCheck && !string.IsNullOrEmpty(OnLessThanTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnLessThanTrigger );
			isTriggered = true;
		}
		else if( level >= LevelToCheck && !string.IsNullOrEmpty(OnGraterThanOrEqualTrigger) )
		{
			// Reached for a level equal to LevelToCheck, such as 5 against 5, when OnEqualTrigger
			// is empty.
			TutorialManager.Instance.TriggerEvent( OnGraterThanOrEqualTrigger );
			isTriggered = true;
		}
		else if( level <= LevelToCheck && !string.IsNullOrEmpty(OnLessThanOrEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnLessThanOrEqualTrigger );
			isTriggered = true;
		}
	}

	override public void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( isTriggered )
			return;

		if( UserManager.Instance == null || UserManager.Instance.User == null)
		{
			// OnNullTrigger fires without a check for an empty name, and it stops all further
			// updates.
			TutorialManager.Instance.TriggerEvent( OnNullTrigger );
			isTriggered = true;
			return;
		}
		
		int level = UserManager.Instance.User.Level;

		// Same branch order as OnStateEnter, and if nothing fires the whole check runs again on
		// the next frame.
		if( level == LevelToCheck && !string.IsNullOrEmpty(OnEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnEqualTrigger );
			isTriggered = true;
		}
		else if( level != LevelToCheck && !string.IsNullOrEmpty(OnNotEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnNotEqualTrigger );
			isTriggered = true;
		}
		else if( level > LevelToCheck && !string.IsNullOrEmpty(OnGraterThanTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnGraterThanTrigger );
			isTriggered = true;
		}
		else if( level < LevelToCheck && !string.IsNullOrEmpty(OnLessThanTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnLessThanTrigger );
			isTriggered = true;
		}
		else if( level >= LevelToCheck && !string.IsNullOrEmpty(OnGraterThanOrEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnGraterThanOrEqualTrigger );
			isTriggered = true;
		}
		else if( level <= LevelToCheck && !string.IsNullOrEmpty(OnLessThanOrEqualTrigger) )
		{
			TutorialManager.Instance.TriggerEvent( OnLessThanOrEqualTrigger );
			isTriggered = true;
		}
	}
}
