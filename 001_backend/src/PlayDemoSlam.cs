/*
 * On state entry, tells PogSlammer to play its demo slam by setting PlayDemoSlam.
 */
using UnityEngine;

public class PlayDemoSlam : StateMachineBehaviour
{
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		PogSlammer.Instance.PlayDemoSlam = true;
	}
}
