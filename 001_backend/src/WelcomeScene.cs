/*
 * Sets up the welcome scene's popups. The canvas is handed to PopupManager. When Google Play
 * services exist, sign-in starts and the WelcomeGUI popup is held back, checked once a second,
 * until no sign-in popup is pending.
 */
using UnityEngine;
using System.Collections;

public class WelcomeScene : MonoBehaviour
{
	[SerializeField]
	Canvas popupCanvas;

	[SerializeField]
	GameObject uiManager;

	// Use this for initialization
	void Start ()
	{
		PopupManager.Instance.setupPopupCanvas(popupCanvas);
		StartCoroutine(setupScene());
	}

	IEnumerator setupScene()
	{
		if(GooglePlayServiceManager.Getinstance() != null)
		{
			initGooglePlayservice();
			while(GooglePlayServiceManager.Getinstance().ShouldWaitforSigninPopup())
			{
				yield return new WaitForSeconds(1f);
			}
		}

		PopupManager.Instance.SpawnPopup("WelcomeGUI", false, true);
	}

	void initGooglePlayservice()
	{
		if(GooglePlayServiceManager.Getinstance() == null)
		{
			return;
		}
		
		Debug.Log("WelcomeScene:initGooglePlayservice");
		GooglePlayServiceManager.Getinstance().SignIn();
	}
}
