/*
 * On state entry, sets PogsSpawner's FixedStackOffset to ToSet, and the value stays after exit.
 */
using UnityEngine;

public class EnableFixedStackOffset : StateMachineBehaviour
{
	public bool ToSet;
	
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		PogsSpawner.Instance.FixedStackOffset = ToSet;
	}
}
