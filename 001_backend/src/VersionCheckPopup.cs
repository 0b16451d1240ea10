using UnityEngine;
using UnityEngine.UI;

public static class CheckVersion
{
    public static bool Checked;
    public static bool NeedUpdate;
    public static bool MaintenanceBreak;
    public static string StoreURL;

    /// <summary>
    /// Compares the app's version with the newest that the game data's current_version lists: an
    /// older app needs the update from the store; a newer one is not served yet, a maintenance
    /// break. Needs the game data.
    /// </summary>
    public static void Check()
    {
        System.Version app = new System.Version(Application.version);
        System.Version newest = null;
        foreach (string version in backend.GlobalDataManager.Data.Config.current_version)
        {
            System.Version served = new System.Version(version.Trim());
            if (newest == null || served > newest)
                newest = served;
        }

        // With no version listed, every app is served.
        NeedUpdate = newest != null && app < newest;
        MaintenanceBreak = newest != null && app > newest;
        // The app's store page, as RateUsPopup links it.
        StoreURL = "market://details?id=com.example.slamgame";
        Checked = true;
    }
}

public class VersionCheckPopup : BasePopup
{
    public string NeedUpdateText;
    public string MaintenanceBreakText;

    public Text Message;

    public override void Start()
    {
        base.Start();
        setupOnClickEventforButton("OkButton", HandleOkay);

        // NeedUpdate takes priority when both flags are set. If neither is set, Message keeps its
        // prefab text.
        if (CheckVersion.NeedUpdate) {
            Message.text = NeedUpdateText;
        } else if (CheckVersion.MaintenanceBreak) {
            Message.text = MaintenanceBreakText;
        }
    }

    /// <summary>
    /// Back behaves like OK, so this popup can only be left through the store or a restart.
    /// </summary>
    public override void HandleBackButton()
    {
        HandleOkay();
    }

    void HandleOkay()
    {
        Debug.Log("handle version check: " + Application.version);
        if (CheckVersion.NeedUpdate) {
            GotoStore (CheckVersion.StoreURL);
        } else {
            Restart();
        }
    }

    void Restart()
    {
        ClosePopup();
        SceneManager.Instance.RestartGame(SceneManager.RestartReason.Unknown);
    }

    /// <summary>
    /// The app quits right after opening the store link, so the outdated build stops running.
    /// </summary>
    void GotoStore(string url)
    {
        Application.OpenURL(url);
        Application.Quit();
    }
}
