using System;
using UnityEngine;

namespace backend
{
    /// <summary>
    /// Drives the start in LoaderScene: connects to the game server, clears a forced logout,
    /// loads global data and Facebook, then logs the saved account in. With no saved account the
    /// choice is left to WelcomeScene. Holds the signed-in User for the rest of the session.
    /// </summary>
    public class UserManager : MonoBehaviour
    {
        public static UserManager Instance { get; private set; }

        /// <summary>
        /// The saved account: player id, Facebook id, global data version and region.
        /// </summary>
        public static string UserDataPath { get { return Config.LocalDataDirPath + "/user.json"; } }

        public User User { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            if (User != null)
            {
                User.Update(Time.deltaTime);
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (User != null)
            {
                User.OnApplicationPause(pauseStatus);
            }
        }

        /// <summary>
        /// Calls back once the start is done, with Main.AccountLogin telling whether an account is
        /// signed in. A failed connection calls nothing: BackendService reports it as a fatal error.
        /// </summary>
        public void Initialize(Action onInitialized)
        {
            User = User.Create();
            User.CreatePVPController();
            BackendService.Instance.Connect(connected =>
            {
                if (connected)
                {
                    SendForceLogout(() => GlobalDataManager.Instance.Initialize(() =>
                    {
                        // An app the game data does not serve stops here: VersionCheckPopup offers
                        // the update or reports the maintenance break.
                        CheckVersion.Check();
                        if (CheckVersion.NeedUpdate || CheckVersion.MaintenanceBreak)
                        {
                            PopupManager.Instance.SpawnPopup("VersionCheckPopup");
                            return;
                        }
                        FacebookManager.Instance.Initialize(initialized => Login(onInitialized));
                    }));
                }
            });
        }

        private void Login(Action onInitialized)
        {
            if (User.IsNewUser)
            {
                if (ATManager.Instance != null)
                {
                    User.InitRegionForNewPlayer();
                }
                Main.Instance.AccountLogin = false;
                onInitialized();
                return;
            }

            Action<User.LoginResult> loggedIn = result =>
            {
                Main.Instance.AccountLogin = result == User.LoginResult.Success;
                onInitialized();
            };
            if (User.IsGuest)
            {
                User.LoginGuest(loggedIn);
            }
            else
            {
                User.LoginFacebook(loggedIn);
            }
        }

        /// <summary>
        /// A session cut after the welcome leaves the server holding it, so the next start asks
        /// the server to drop it before logging in again.
        /// </summary>
        private void SendForceLogout(Action done)
        {
            if (!Utils.ExistsFile(Config.LocalDataForceLogoutFile))
            {
                done();
                return;
            }
            string playerID = Utils.ReadJSONFile<string>(Config.LocalDataForceLogoutFile);
            BackendService.Instance.SendRequest(new ForceLogout(new ForceLogout.Params { playerID = playerID }, response =>
            {
                Utils.DeleteFile(Config.LocalDataForceLogoutFile);
                done();
            }));
        }

        public void ForceLogoutNextSession()
        {
            Utils.WriteJSONFile(Config.LocalDataForceLogoutFile, User.PlayerID);
        }

        public void OnFatalError(int errorCode)
        {
            Debug.LogWarning("UserManager: fatal error " + errorCode);
        }

        /// <summary>
        /// Logs out: the saved account is forgotten, so the restart that follows offers the choice
        /// again.
        /// </summary>
        public void Reset()
        {
            if (!User.IsGuest)
            {
                FacebookManager.Instance.Logout();
            }
            User.DeleteUserData();
            Main.Instance.AccountLogin = false;
        }
    }
}
