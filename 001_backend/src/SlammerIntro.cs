/*
 * Starts the slammer's appear animation and reports the intro's end to PogSlammer.
 */
using UnityEngine;

public class SlammerIntro : MonoBehaviour {

	public void Play () {
		Animator animator = GetComponent<Animator>();
		animator.SetTrigger("Appear");
	}

	public void Finish()
	{
		PogSlammer.Instance.FinishIntro();
	}

}
