// The start: the loader scene's part for notifications, the debug console, the asset-bundle loading
// dialog, the version check's popup and the tutorial's text popup.
using System.Collections.Generic;
using backend;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Start
    {
        internal static void LoaderScene(GameObject game, Dictionary<string, GameObject> prefabs)
        {
            // The app's version is the one its requests carry.
            Application.version = game.GetComponent<BackendService>().ClientVersion;
            // Remote notifications register once a run, as the store object is made once.
            if (NPPushNotificationController.GetInstance() == null)
            {
                new NPPushNotificationController();
            }

            // The loading dialog holds the bar and the "done/total" text, and is hidden until shown.
            AssetBundleLoader loader = game.GetComponent<AssetBundleLoader>();
            loader.LoadingDialog = Scenes.Panel(game.transform, "LoadingDialog");
            loader.LoadingBar = Scenes.Child<SimpleLoadingBar>(loader.LoadingDialog, "LoadingBar");
            loader.LoadingBar.gameObject.AddComponent<Image>();
            loader.LoaingText = Scenes.Child<Text>(loader.LoadingDialog, "LoadingText");
            loader.LoadingDialog.gameObject.SetActive(false);

            VersionCheckPopup version = prefabs["VersionCheckPopup"].GetComponent<VersionCheckPopup>();
            version.NeedUpdateText = "A new version is out. Update to go on playing.";
            version.MaintenanceBreakText = "We are under a short maintenance break. Please come back soon.";
            UnityEngine.Object.FindObjectsOfType<PopupManager>()[0].tutorialTextPopupPrefabs = new[] { (RectTransform)prefabs["TutorialTextPopup"].transform };

            if (UnityEngine.Object.FindObjectsOfType<NewConsole>().Length == 0)
            {
                Console();
            }
        }

        // The debug console: consoleButton opens and closes its panel, which lists the logs.
        private static void Console()
        {
            GameObject go = new GameObject("Console");
            go.AddComponent<DontDestroyOnLoad>();
            NewConsole console = go.AddComponent<NewConsole>();
            ConsoleUIController ui = go.AddComponent<ConsoleUIController>();
            ui.consoleButton = Scenes.Child<Button>(go.transform, "consoleButton").gameObject;
            ui.consoleButton.GetComponent<Button>().onClick.AddListener(ui.OnToggleConsole);
            ui.consoleAlphaSlider = Scenes.Panel(go.transform, "consoleAlphaSlider").gameObject;
            ui.toggleGetInput = Scenes.Child<Toggle>(go.transform, "toggleGetInput");
            RectTransform panel = Scenes.Panel(go.transform, "consolePanel");
            ui.consolePanel = panel.gameObject;
            ui.logScrollRect = Scenes.Child<ScrollRect>(panel, "logScrollRect");
            ui.logText = Scenes.Child<Text>(ui.logScrollRect.transform, "logText");
            ui.filterInputField = Scenes.Child<InputField>(panel, "filterInputField");
            ui.toggleLog = Scenes.Child<Toggle>(panel, "toggleLog");
            ui.toggleWarning = Scenes.Child<Toggle>(panel, "toggleWarning");
            ui.toggleAssert = Scenes.Child<Toggle>(panel, "toggleAssert");
            ui.toggleError = Scenes.Child<Toggle>(panel, "toggleError");
            ui.toggleException = Scenes.Child<Toggle>(panel, "toggleException");
            ui.toggleRecord = Scenes.Child<Toggle>(panel, "toggleRecord");
            ui.toggleCollapse = Scenes.Child<Toggle>(panel, "toggleCollapse");
            ui.toggleToBottom = Scenes.Child<Toggle>(panel, "toggleToBottom");
            ui.toggleAutoCopyToClipboard = Scenes.Child<Toggle>(panel, "toggleAutoCopyToClipboard");
            // Every type shown, recording, kept at the newest log.
            foreach (Toggle toggle in new[] { ui.toggleLog, ui.toggleWarning, ui.toggleAssert, ui.toggleError, ui.toggleException, ui.toggleRecord, ui.toggleToBottom })
            {
                toggle.isOn = true;
            }
            Scenes.Child<Button>(panel, "ClearButton").onClick.AddListener(ui.Clear);
            Scenes.Child<Button>(panel, "CopyButton").onClick.AddListener(ui.CopyLogToClipboard);
            panel.gameObject.SetActive(false);
            ui.consoleAlphaSlider.SetActive(false);
            ui.toggleGetInput.gameObject.SetActive(false);
            ui.Setup(console);
        }
    }
}
