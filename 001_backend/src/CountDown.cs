/*
 * Singleton that starts or stops a countdown by setting one of two configurable Animator triggers
 * on the assigned animator.
 */
using UnityEngine;
public class CountDown : MonoBehaviour
{
	public static CountDown Instance;

	public Animator animator;

	public string StartCountDownTrigger = "StartCountDown";
	public string StopCountDownTrigger = "StopCountDown";

	void Awake()
	{
		// The last instance to wake wins.
		Instance = this;
	}

	void Destroy()
	{
		Instance = null;
	}

	// Use this for initialization
	void Start ()
	{
		
	}

	public void StartCountDown()
	{
		animator.SetTrigger(StartCountDownTrigger);
	}

    public void StopCountDown()
    {
        animator.SetTrigger(StopCountDownTrigger);
    }
	
}
