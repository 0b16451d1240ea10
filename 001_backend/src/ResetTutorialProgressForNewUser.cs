/*
 * On state entry, asks TutorialManager to clear the stored checkpoint if the user is level 1.
 */
using UnityEngine;

public class ResetTutorialProgressForNewUser : StateMachineBehaviour
{
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		TutorialManager.Instance.ResetTutorialProgressForNewUser ();
	}
}
