/*
 * On state entry, sets TutorialManager's in-memory IsTutorialComplete flag to ToSet.
 */
using UnityEngine;

public class SetTutorialComplete : StateMachineBehaviour
{
	public bool ToSet;
	public string Note = "Tick ToSet to enable / Untick to disable";
	
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		TutorialManager.Instance.SetTutorialComplete(ToSet);
	}
}
