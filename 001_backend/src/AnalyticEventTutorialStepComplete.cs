/*
 * On state entry, records that TutorialStep of TutorialCode is complete through ATManager, and
 * skips this when no ATManager instance exists.
 */
using UnityEngine;

public class AnalyticEventTutorialStepComplete : StateMachineBehaviour
{
	public string TutorialCode;
	public string TutorialStep;

	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( ATManager.Instance != null )
		{
			ATManager.Instance.RecordTutorialStepComplete(TutorialCode,TutorialStep);
		}
	}
}
