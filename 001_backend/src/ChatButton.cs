/*
 * Tints every bubble image each frame, with DisabledColor while the taunt manager says taunts
 * cannot be sent and NormalColor otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatButton : MonoBehaviour
{
	public Image[] BubbleImages;

	public Color NormalColor;

	public Color DisabledColor;

	private void Update()
	{
		foreach (Image image in this.BubbleImages)
		{
			image.color = ((!TauntManager.Instance.CanSend) ? this.DisabledColor : this.NormalColor);
		}
	}
}
