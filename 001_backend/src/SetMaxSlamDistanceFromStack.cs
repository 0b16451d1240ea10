/*
 * On state entry, sets how far from the stack PogSlammer allows a slam to DistanceFromStack.
 */
using UnityEngine;

public class SetMaxSlamDistanceFromStack : StateMachineBehaviour
{
	public float DistanceFromStack;

	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		PogSlammer.Instance.MaxDistanceFromStack = DistanceFromStack;
	}
}
