/*
 * On state entry, stores CheckPoint in PlayerPrefs through TutorialManager, replacing any earlier
 * checkpoint.
 */
using UnityEngine;

public class SetTutorialCheckPoint : StateMachineBehaviour
{
	public string CheckPoint;

	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		TutorialManager.SetCheckPoint( CheckPoint );
	}
}
