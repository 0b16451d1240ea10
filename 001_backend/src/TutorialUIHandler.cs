/*
 * Reconfigures the tutorial UI each time its Animator state is entered. With RefreshUI ticked, it
 * only asks MainSceneUIManager to reset the UI. Otherwise it sets the override mode, then for each
 * ButtonHandler applies the enable, hide and highlight settings and wires the button's click to
 * fire TriggerName through TutorialManager, and last applies hide and highlight to each
 * UIElementHandler. Panels are passed to MainSceneUIManager by their enum name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialUIHandler : StateMachineBehaviour
{
	[System.Serializable]
	public struct UIElementHandler
	{
		public Panel UIPanel;
		public string UIName;
		public bool Hide;
		public bool HighLight;
	}

	[System.Serializable]
	public struct ButtonHandler
	{
		public Panel UIPanel;
		public string ButtonName;
		public string TriggerName;
		public bool Enable;
		public bool Hide;
		public bool HighLight;
		public bool HighLightInWorldSpace;
		public Vector3 HighLightPosition;
		public Vector3 HighLightRotation;
		public Vector3 HighLightScale;
	}

	/// <summary>
	/// Unity stores these by number in serialized assets, so changing the values or their order
	/// remaps existing entries. ToString gives TopPanel, BottomPanel or WorldUICanvas.
	/// </summary>
	public enum Panel
	{
		TopPanel = 0,
		BottomPanel = 1,
		WorldUICanvas = 2,
	}

	public bool OverrideUIHandler;
	public bool RefreshUI;
	public ButtonHandler[] ButtonsHandler;
	public UIElementHandler[] UIElementsHandler;

	override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);

		// Returns before any override, button or element setup, so both arrays are ignored in this
		// state.
		if( RefreshUI )
		{
			MainSceneUIManager.Instance.ResetUI();
			return;
		}
		
		MainSceneUIManager.Instance.SetupOverrideUIController( OverrideUIHandler );

		setButtonsStatus();
		setUIElementStatus();
	}

	private void setUIElementStatus()
	{
		for( int i = 0; i < UIElementsHandler.Length; i++ )
		{
			MainSceneUIManager.Instance.SpecialUIElementHandler( UIElementsHandler[i].UIPanel.ToString(),
																 UIElementsHandler[i].UIName,
																 UIElementsHandler[i].Hide,
																 UIElementsHandler[i].HighLight
																 );
		}
	}

	private void setButtonsStatus()
	{
		for( int i=0; i < ButtonsHandler.Length; i++ )
		{
			MainSceneUIManager.Instance.SpecialButtonHandler( ButtonsHandler[i].UIPanel.ToString(), 
														  	ButtonsHandler[i].ButtonName, 
														  	ButtonsHandler[i].Enable,
														  	ButtonsHandler[i].Hide,
														  	ButtonsHandler[i].HighLight,
														  	ButtonsHandler[i].HighLightInWorldSpace,
														  	ButtonsHandler[i].HighLightPosition,
														  	ButtonsHandler[i].HighLightRotation,
														  	ButtonsHandler[i].HighLightScale
															);
			addListener( ButtonsHandler[i].UIPanel.ToString(), ButtonsHandler[i].ButtonName, ButtonsHandler[i].TriggerName );
		}
	}

	private void removeAllButtonListeners()
	{
		for( int i=0; i < ButtonsHandler.Length; i++ )
		{
			removeListener( ButtonsHandler[i].UIPanel.ToString(), ButtonsHandler[i].ButtonName );
		}
	}

	private void removeListener( string uiPanel, string buttonName )
	{
		Button button = MainSceneUIManager.Instance.GetButtonByButtonName( uiPanel, buttonName );
		// RemoveAllListeners removes every listener added in code, not only those from this
		// behaviour, while listeners set in the inspector stay.
		button.onClick.RemoveAllListeners();
	}

	// The action added for each event, so that the next entry removes it (a new lambda removes nothing).
	private readonly Dictionary<string, UnityAction> triggers = new Dictionary<string, UnityAction>();

	private void addListener( string uiPanel, string buttonName, string eventName )
	{
		Button button = MainSceneUIManager.Instance.GetButtonByButtonName( uiPanel, buttonName );
		UnityAction trigger;
		if( !triggers.TryGetValue( eventName, out trigger ) )
			triggers[eventName] = trigger = () => { TutorialManager.Instance.TriggerEvent( eventName );};
		// Removing before adding keeps a single copy when the state is entered again.
		button.onClick.RemoveListener( trigger );
		button.onClick.AddListener( trigger );
	}
}
