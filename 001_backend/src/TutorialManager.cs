/*
 * Drives the tutorial Animator on the same GameObject. The named helper methods and TriggerEvent
 * set Animator triggers, SetParameter sets int or float parameters, and state behaviours read and
 * change this manager's state. The checkpoint string is kept in PlayerPrefs, so it outlives the
 * session, whereas IsTutorialComplete is held only in memory.
 */
using UnityEngine;
using backend;

public class TutorialManager : MonoBehaviour 
{
	public static TutorialManager Instance;

	/// <summary>
	/// Trigger names that the helper methods below send, and each one must match a trigger
	/// parameter in the Animator.
	/// </summary>
	public string StartSinglePlayerEvent = "StartSinglePlayer";
	public string ReadyToStartTutorial = "ReadyToStartTutorial";
	public string AIMatchOver = "AIMatchOver";
	public string ReadyToStartAIMatch = "OnboardingBattleTrue";
	public string BackToBattleLobby = "BackToBattleLobby";

	public bool IsTutorialComplete{ get; private set; }
	Animator StateMachine;

	const string TUTORIAL_CHECKPOINT = "TutorialCheckpoint";

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	void Start () 
	{
		// The Animator is fetched in Start, so TriggerEvent and SetParameter need Start to have
		// run first.
		StateMachine = GetComponent<Animator>();
	}

	public void ResetTutorialProgressForNewUser()
	{
		if( !UserManager.Instance )
			return;

		User user = UserManager.Instance.User;

		// Only a level 1 user loses the stored checkpoint, and users at higher levels keep it.
		if( user.Level == 1 )
		{
			ClearCheckPoint();
		}
	}

	public static void SetCheckPoint( string checkPoint )
	{
		PlayerPrefs.SetString( TUTORIAL_CHECKPOINT, checkPoint );
	}

	public static string GetCheckPoint()
	{
		// Returns null when nothing is stored, which callers can tell apart from a stored empty
		// string.
		return PlayerPrefs.HasKey(TUTORIAL_CHECKPOINT) ? PlayerPrefs.GetString(TUTORIAL_CHECKPOINT) : null;
	}

	public static void ClearCheckPoint()
	{
		PlayerPrefs.DeleteKey( TUTORIAL_CHECKPOINT );
	}

	public void SetTutorialComplete( bool ToSet )
	{
		IsTutorialComplete = ToSet;
	}

	public void StartSinglePlayer()
	{
		TriggerEvent(StartSinglePlayerEvent);
	}

	public void StartTutorial()
	{
		TriggerEvent(ReadyToStartTutorial);
	}

	public void EndAIMatch()
	{
		TriggerEvent(AIMatchOver);
	}

	public void ReadyForAIMatch()
	{
		TriggerEvent( ReadyToStartAIMatch );
	}

	public void ReadyForSendingBackSoloSpace()
	{
		TriggerEvent( BackToBattleLobby );
	}

	public void TriggerEvent( string eventName )
	{
		StateMachine.SetTrigger(eventName);
	}

	public void SetParameter(string param, int value)
	{
		StateMachine.SetInteger(param, value);
	}

	public void SetParameter(string param, float value)
	{
		StateMachine.SetFloat(param, value);
	}
}
