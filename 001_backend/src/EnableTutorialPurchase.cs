/*
 * On state entry, enables tutorial purchases in StoreManager, and exit does not disable them.
 */
using UnityEngine;

public class EnableTutorialPurchase : StateMachineBehaviour
{
	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		StoreManager.Instance.EnableTutorialPurchase = true;
	}
}
