using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tab of the bottom bar, with a Button on its object or below it. Navigate changes to its
/// space; MainSceneUIManager attaches it to the button's click, again after every space change,
/// because BaseUIManager then clears the buttons' listeners.
/// </summary>
public class NavigationButton : MonoBehaviour {

	public enum NavigationState
	{
		Normal,
		Navigation,
		Notification
	}

	[SerializeField]
	private string spaceId;

	public NavigationState State { get; private set; }

	public bool interactable {
		get { return button.interactable; }
		set { button.interactable = value; }
	}

	private Button button {
		get { return GetComponentInChildren<Button>(); }
	}

	/// <summary>
	/// The state is kept and sent as a trigger of the same name to the Animator on this object,
	/// if there is one.
	/// </summary>
	public void SetState(NavigationState state)
	{
		State = state;

		Animator animator = GetComponent<Animator>();
		if (animator != null) {
			animator.SetTrigger(state.ToString());
		}
	}

	/// <summary>
	/// Does nothing while the space is already the current one or before SpaceManager has one.
	/// </summary>
	public void Navigate()
	{
		if (SpaceManager.Instance == null || SpaceManager.Instance.CurrentSpace == null) {
			return;
		}

		if (SpaceManager.Instance.CurrentSpace.SpaceId != spaceId) {
			SpaceManager.Instance.ChangeSpace(spaceId);
		}
	}
}
