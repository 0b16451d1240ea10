/*
 * On state entry, fires OnNull when no checkpoint is stored or the stored one is empty. Otherwise
 * it fires OnEqualTrigger or OnNotEqualTrigger, depending on an exact, case-sensitive match with
 * CheckPointToCompare.
 */
using UnityEngine;

public class GetTutorialCheckPoint : StateMachineBehaviour 
{
	public string CheckPointToCompare;
	public string OnEqualTrigger;
	public string OnNotEqualTrigger;
	public string OnNull;

	override public void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		string checkPoint = TutorialManager.GetCheckPoint();
		
		if( string.IsNullOrEmpty(checkPoint) )
		{
			TutorialManager.Instance.TriggerEvent( OnNull );
		}
		else
		{
			string targetEvent = checkPoint == CheckPointToCompare ? OnEqualTrigger : OnNotEqualTrigger;
			TutorialManager.Instance.TriggerEvent( targetEvent );
		}
	}
}
