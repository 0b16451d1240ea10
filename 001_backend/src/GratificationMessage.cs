/*
 * Scene singleton that fires named triggers on this object's Animator, which is fetched in Start,
 * so Play works only after Start.
 */
using UnityEngine;

public class GratificationMessage : MonoBehaviour 
{
	public static GratificationMessage Instance;

	private Animator animator;

	private void Awake()
	{
		Instance = this;	
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void Start()
	{
		animator = GetComponent<Animator>();
	}

	public void Play(string trigger)
	{
		animator.SetTrigger(trigger);
	}
}
