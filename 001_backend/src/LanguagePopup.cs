/*
 * Shows a language picker in which each language button closes the popup and reports the chosen
 * language name to ATManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using I2.Loc;

class LanguagePopup:BasePopup{


	public LanguagePopup(){}

	/// <summary>
	/// Wires the close button and ten language buttons. Each delegate passes a fixed language name,
	/// so adding a language means adding a button name here.
	/// </summary>
	public override void SetupButtons(){
		base.SetupButtons();
		setupOnClickEventforButton("CloseButton", ClosePopup);
		setupOnClickEventforButton("ButtonENG", delegate {  OnChangeLanguage("English"); });
		setupOnClickEventforButton("ButtonSPA", delegate {  OnChangeLanguage("Spanish"); });
		setupOnClickEventforButton("ButtonPOR", delegate {  OnChangeLanguage("Portuguese"); });
		setupOnClickEventforButton("ButtonRUS", delegate {  OnChangeLanguage("Russian"); });
		setupOnClickEventforButton("ButtonJAP", delegate {  OnChangeLanguage("Japanese"); });
		setupOnClickEventforButton("ButtonKOR", delegate {  OnChangeLanguage("Korean"); });
		setupOnClickEventforButton("ButtonGER", delegate {  OnChangeLanguage("German"); });
		setupOnClickEventforButton("ButtonFRA", delegate {  OnChangeLanguage("French"); });
		setupOnClickEventforButton("ButtonTUR", delegate {  OnChangeLanguage("Turkish"); });
		setupOnClickEventforButton("ButtonITA", delegate {  OnChangeLanguage("Italian"); });
	}

	public void OnChangeLanguage(string language)
    {
		// The popup closes before the choice is recorded.
		ClosePopup();
		ATManager.Instance.RecordChangeLanguage(language);
    }

}
