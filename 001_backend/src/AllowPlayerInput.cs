/*
 * On state entry, ticking ToSet lifts PogSlammer's tutorial input block and unticking it turns the
 * block on.
 */
using UnityEngine;

public class AllowPlayerInput : StateMachineBehaviour
{
	public bool ToSet;
	
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		PogSlammer.Instance.TutorialBlockingInput = !ToSet;
	}
}
