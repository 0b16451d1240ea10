/*
 * On entering its Animator state, sets MainScene's AllowDeductSlam to ToSet, and leaving the state
 * leaves it as set.
 */
using UnityEngine;

public class AllowDeductSlam : StateMachineBehaviour
{
	public bool ToSet;
	public string Note = "Tick ToSet to enable / Untick to disable";
	
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		MainScene.Instance.AllowDeductSlam = ToSet;
	}
}
