/*
 * Each frame, shows the taunts for one side of a match in a speech bubble. Every message slot is
 * hidden first, then one slot is filled per taunt, showing either text or an emoticon. The bubble
 * itself is hidden when there are no taunts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChatBubble : MonoBehaviour
{
	public GameObject BubbleObject;

	public GameObject[] MessageObjects;

	public Text[] Messages;

	public Image[] Icons;

	public bool isClientBubble;

	private void Update()
	{
		if (PogsManager.Instance == null)
		{
			return;
		}
		foreach (GameObject messageObject in this.MessageObjects)
		{
			messageObject.SetActive(false);
		}
		bool isPureClient = !PogsManager.Instance.isServer && PogsManager.Instance.isClient;
		// A bubble shows received taunts when its isClientBubble flag differs from whether this
		// instance is a pure client; a client bubble on a pure client shows sent taunts.
		List<TauntManager.Taunt> list = (isPureClient != this.isClientBubble) ? TauntManager.Instance.ReceivedTaunts : TauntManager.Instance.SentTaunts;
		this.BubbleObject.SetActive(list.Count > 0);
		// Expects MessageObjects, Messages and Icons to have at least as many entries as the taunt
		// list.
		for (int j = 0; j < list.Count; j++)
		{
			this.MessageObjects[j].SetActive(true);
			this.Messages[j].text = list[j].ToString();
			Sprite emoticon = TauntManager.Instance.GetEmoticon(list[j]);
			this.Messages[j].gameObject.SetActive(emoticon == null);
			this.Icons[j].gameObject.SetActive(emoticon != null);
			if (emoticon != null)
			{
				this.Icons[j].sprite = emoticon;
			}
		}
	}
}
