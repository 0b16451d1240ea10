/*
 * On state entry, turns SpaceController's EnableAIPvP on, and this behaviour never turns it off.
 */
using UnityEngine;

public class EnableAIOpponent : StateMachineBehaviour
{
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		SpaceController.Instance.EnableAIPvP = true;
	}
}
