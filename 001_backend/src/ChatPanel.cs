/*
 * Controls the taunt picker shown during multiplayer matches. The chat button opens the panel when
 * a taunt can be sent. Update closes the panel outside the Multi space, when the result popup is
 * showing, when the taunt list is full, or when the player clicks somewhere that is not a UI
 * element. Opening the panel fills the taunt buttons from the current slammer's taunt list.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using backend;

public class ChatPanel : MonoBehaviour
{
	[Serializable]
	public struct TauntButton
	{
		public Button button;

		public Text text;

		public Image icon;

		public Image background;

		public int id;
	}

	public Button ChatButton;

	public ChatPanel.TauntButton[] TauntButtons;

	private float checkClickDelay;

	public void SendTaunt(int id)
	{
		PogsManager.Instance.SendTaunt(id);
	}

	public void OnChatButtonClicked()
	{
		// Opening swaps the panel in for the chat button; Update does the reverse swap.
		if (!base.gameObject.activeInHierarchy && TauntManager.Instance.CanSend)
		{
			base.gameObject.SetActive(true);
			this.ChatButton.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (SpaceManager.Instance.CurrentSpace.SpaceId != "Multi" || PopupManager.Instance.PopupDidDisplay("ResultPopup(Clone)"))
		{
			base.gameObject.SetActive(false);
			this.ChatButton.gameObject.SetActive(false);
		}
		if (this.checkClickDelay > 0f)
		{
			// Dividing by timeScale counts the delay down in unscaled time, so slow motion does
			// not stretch it.
			this.checkClickDelay -= Time.deltaTime / Time.timeScale;
		}
		else
		{
			this.checkClickDelay = 0f;
			// Closes on a click that is not over a UI element, or as soon as the taunt list is
			// full.
			if ((Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject()) || TauntManager.Instance.TauntFull)
			{
				base.gameObject.SetActive(false);
				this.ChatButton.gameObject.SetActive(true);
			}
		}
	}

	private void OnEnable()
	{
		if (UserManager.Instance == null)
		{
			return;
		}
		// Looks up the slammer by its id as a string; the same key is used to fetch emoticons.
		string key = UserManager.Instance.User.SlammerID.ToString();
		SlammerData slammerData = PogsDatabase.Instance.SlammerDataLookup[key];
		foreach (ChatPanel.TauntButton tauntButton in this.TauntButtons)
		{
			tauntButton.button.gameObject.SetActive(false);
		}
		int buttonIndex = 0;
		// Fills only as many buttons as both the slammer's taunts and TauntButtons allow; any
		// extra buttons stay hidden from the loop above.
		while (buttonIndex < slammerData.Taunts.Length && buttonIndex < this.TauntButtons.Length)
		{
			this.TauntButtons[buttonIndex].button.gameObject.SetActive(true);
			string text = slammerData.Taunts[buttonIndex];
			Sprite emoticon = TauntManager.Instance.GetEmoticon(key, this.TauntButtons[buttonIndex].id);
			// A taunt with an emoticon shows the icon alone; one without shows text on its
			// background.
			this.TauntButtons[buttonIndex].text.gameObject.SetActive(emoticon == null);
			this.TauntButtons[buttonIndex].icon.gameObject.SetActive(emoticon != null);
			this.TauntButtons[buttonIndex].background.gameObject.SetActive(emoticon == null);
			this.TauntButtons[buttonIndex].text.text = text;
			this.TauntButtons[buttonIndex].icon.sprite = emoticon;
			buttonIndex++;
		}
		GameplayStats.Instance.OpenChatPanel();
	}

	private void OnDisable()
	{
		// After the panel is reopened, it ignores outside clicks for one unscaled second, so the
		// click that opened it cannot close it at once.
		this.checkClickDelay = 1f;
	}
}
