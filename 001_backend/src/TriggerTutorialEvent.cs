/*
 * Lets UI events fire a named trigger on TutorialManager's Animator.
 */
using UnityEngine;

public class TriggerTutorialEvent : MonoBehaviour 
{
	public void TriggerEvent( string eventName )
	{
		TutorialManager.Instance.TriggerEvent( eventName );
	}
}
