using UnityEngine;

public class ResetTutorialData : StateMachineBehaviour
{
	// The tutorial starts over: no checkpoint kept and not complete.
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		TutorialManager.ClearCheckPoint();
		TutorialManager.Instance.SetTutorialComplete( false );
	}
}
