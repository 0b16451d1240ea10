using UnityEngine;

public class AnalyticEventTutorialComplete : StateMachineBehaviour
{
	public string TutorialCode;

	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// If the analytics manager is absent, recording is skipped, but the achievement step below
		// still runs.
		if( ATManager.Instance != null )
		{
			ATManager.Instance.RecordTutorialComplete(TutorialCode);
		}

		// When tutorial complete, should complete the achievement too
		if( AchievementManager.GetInstance() != null )
		{
			AchievementManager.GetInstance().ForceCompleteAchievementType(AchievementEventDefinition.EventDataType.CheckpointOnboard);
			AchievementManager.GetInstance().SaveAndUnlockAllAchievement();	// Re assert the user has completed
		}
	}
}
