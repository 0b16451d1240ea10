/*
 * Logs Message to the Unity console each time its Animator state is entered.
 */
using UnityEngine;

public class StateMachineLog : StateMachineBehaviour
{
	public string Message;
	
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Debug.Log( Message );
	}

}
