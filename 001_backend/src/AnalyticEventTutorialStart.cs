/*
 * On state entry, records the start of TutorialCode through ATManager, and skips this when no
 * ATManager instance exists.
 */
using UnityEngine;


public class AnalyticEventTutorialStart : StateMachineBehaviour
{
	public string TutorialCode;

	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( ATManager.Instance != null )
		{
			ATManager.Instance.RecordTutorialStart(TutorialCode);
		}
	}
}
