// Scaffolding: the project's own classes that are still missing, declared with the members their callers use. Each body throws until the class is written for real (DESIGN.md "Whole build first").
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PogsManager : NetworkBehaviour
{
    public enum GameType { PvP }
    public enum EndMatchReason { StackEmpty, OpponentLeft, Disconnected, OpponentIdleTimeout, IdleTimeout, FailedToStart }
    [Serializable] public class MatchSettings
    {
        public Vector3 MinPogBoostForce;
        public Vector3 MaxPogBoostForce;
        public float MinPogBoostTorque;
        public float MaxPogBoostTorque;
        public float ExtraMassOnPogBoost;
        public Vector3[] FlippedPogsLocations;
    }
    public class ReconnectData
    {
        public string matchType;
        public string matchId;
        public string roomName;
        public string password;
        public string hostId;
        public string clientId;
        public bool isHost;
        public bool clientStart;
        public List<GameplayStats.PogDetail> remainingPogs;
        public List<GameplayStats.PogDetail> hostFlippedPogs;
        public List<GameplayStats.PogDetail> clientFlippedPogs;
    }
    [Serializable] public class IntEvent : UnityEvent<int> { }
    [Serializable] public class MatchOverEvent : UnityEvent<EndMatchReason, bool> { }

    public static PogsManager Instance;
    public static EndMatchReason MatchEndReason;
    public float DefaultTimeScale;
    public bool AllowAddExp;
    public bool IsReady;
    public bool IsClientPogsManagerReady;
    public bool MatchStarted;
    public bool IsPlayingWithAI;
    public bool IsWaitingForClearStackResult;
    public bool ClientWaitingForNotifyFlip;
    public bool RematchRequestSent;
    public bool RematchRequestReceived;
    public string OpponentId;
    public PogPlayer[] Players;
    public PogPlayer CurrentPlayer { get { throw new NotImplementedException("pending"); } }
    public CoinsCalculator CoinsController;
    public MatchSettings CurrentMatchSettings;
    public ReconnectData DataToReconnect;
    public UnityEvent OnClientStart = new UnityEvent();
    public UnityEvent OnServerStart = new UnityEvent();
    public UnityEvent OnPostSlammed = new UnityEvent();
    public UnityEvent OnStackClear = new UnityEvent();
    public UnityEvent OnReceiveOpponentId = new UnityEvent();
    public UnityEvent OnStartTurn = new UnityEvent();
    public UnityEvent OnOutOfSlams = new UnityEvent();
    public IntEvent OnEarnEXP = new IntEvent();
    public MatchOverEvent OnMatchOver = new MatchOverEvent();

    public static int GetScoreForPog(string pogId) { throw new NotImplementedException("pending"); }
    public static List<string> GetPogsWon(int playerIndex) { throw new NotImplementedException("pending"); }
    public static void ClientCachedPogsExchange() { throw new NotImplementedException("pending"); }
    public void SetMatchSetting(string name) { throw new NotImplementedException("pending"); }
    public void StartSinglePlayer() { throw new NotImplementedException("pending"); }
    public void StartMultiplayer() { throw new NotImplementedException("pending"); }
    public void StartMultiplayerAsClient() { throw new NotImplementedException("pending"); }
    public void StartMultiplayerWithAI() { throw new NotImplementedException("pending"); }
    public void OnReceivedOpponentCancel() { throw new NotImplementedException("pending"); }
    public void PlayNetworkedSound(string soundName) { throw new NotImplementedException("pending"); }
    public void SendTaunt(int id) { throw new NotImplementedException("pending"); }
    public void Slam(Vector3 position, float strength) { throw new NotImplementedException("pending"); }
    public void WantRematch() { throw new NotImplementedException("pending"); }
}

public class PogSlammer : MonoBehaviour
{
    public static PogSlammer Instance;
    public bool TutorialBlockingInput;
    public bool DisablePlayerInput;
    public bool PlayDemoSlam;
    public float MaxDistanceFromStack;
    public bool IsAlreadyCollided;
    public bool IsDragging;

    public void AddSlammer(string playerId, Transform slammer) { throw new NotImplementedException("pending"); }
    public void RemoveSlammer(string playerId, Transform slammer) { throw new NotImplementedException("pending"); }
    public void PlaySlammerIntro(string playerId) { throw new NotImplementedException("pending"); }
    public void FinishIntro() { throw new NotImplementedException("pending"); }
    public void SwitchSlammer(string slammerId) { throw new NotImplementedException("pending"); }
}

public class NetworkPogPlayer : NetworkBehaviour
{
    public static NetworkPogPlayer LocalPlayer;
    public static List<NetworkPogPlayer> Players = new List<NetworkPogPlayer>();
}

public class NavigationButton : MonoBehaviour
{
    public enum NavigationState { Normal, Navigation, Notification }
    public bool interactable { get { throw new NotImplementedException("pending"); } set { throw new NotImplementedException("pending"); } }

    public void SetState(NavigationState state) { throw new NotImplementedException("pending"); }
}

public class PageController : MonoBehaviour
{
    public UnityEvent OnStartChangePage = new UnityEvent();
    public UnityEvent OnFinishChangePage = new UnityEvent();
    public UnityEvent OnSetNextPageData = new UnityEvent();
    public UnityEvent OnSetPreviousPageData = new UnityEvent();
    public bool Interactable { get { throw new NotImplementedException("pending"); } set { throw new NotImplementedException("pending"); } }
    public bool IsMoving { get { throw new NotImplementedException("pending"); } }
    public bool ChangingPage { get { throw new NotImplementedException("pending"); } }
    public float NormalizedContainerPosition { get { throw new NotImplementedException("pending"); } }
    public int CurrentPageIndex { get { throw new NotImplementedException("pending"); } }
    public int NextPageIndex { get { throw new NotImplementedException("pending"); } }
    public int PreviousPageIndex { get { throw new NotImplementedException("pending"); } }

    public void Initialize() { throw new NotImplementedException("pending"); }
    public void ChangePage(int direction, bool forceChange = false) { throw new NotImplementedException("pending"); }
    public void Next(bool force) { throw new NotImplementedException("pending"); }
    public void Previous(bool force) { throw new NotImplementedException("pending"); }
    public int GetPageIndex(int direction) { throw new NotImplementedException("pending"); }
    public List<PogStack> GetPageItems(int pageControllerIndex) { throw new NotImplementedException("pending"); }
    public List<PogStack> GetCurrentPageItems() { throw new NotImplementedException("pending"); }
    public List<PogStack> GetNextPageItems() { throw new NotImplementedException("pending"); }
    public List<PogStack> GetPreviousPageItems() { throw new NotImplementedException("pending"); }
    public void SetPageItems(int pageControllerIndex, List<PogStack> items) { throw new NotImplementedException("pending"); }
    public void SetPageItem(int pageControllerIndex, PogStack item, Transform position) { throw new NotImplementedException("pending"); }
    public void SetParentToPage(Transform t, int pageControllerIndex) { throw new NotImplementedException("pending"); }
    public void ShowActivePage(int pageControllerIndex, bool show) { throw new NotImplementedException("pending"); }
    public GameObject GetExtraItem(int pageControllerIndex, string key) { throw new NotImplementedException("pending"); }
    public void SetExtraItem(int pageControllerIndex, string key, GameObject item) { throw new NotImplementedException("pending"); }
    public void ResetItemPosition(int pageControllerIndex, int itemIndex) { throw new NotImplementedException("pending"); }
    public void ResetItemsPositions(int pageControllerIndex) { throw new NotImplementedException("pending"); }
}

public class NewConsole : MonoBehaviour
{
    public event Action<string> OnUpdateLogDisplay;

    public void SetShowLog(LogType type, bool show) { throw new NotImplementedException("pending"); }
    public void SetFilterText(string filter) { throw new NotImplementedException("pending"); }
    public void SetCollapse(bool collapse) { throw new NotImplementedException("pending"); }
    public void SetRecord(bool record) { throw new NotImplementedException("pending"); }
    public void SetAutoCopyToClipboard(bool value) { throw new NotImplementedException("pending"); }
    public void CopyLogToClipboard() { throw new NotImplementedException("pending"); }
    public void ClearLogs() { throw new NotImplementedException("pending"); }
}

public class FBInviteElement : MonoBehaviour
{
    public event Action<bool> OnSelectValueChanged;

    public void SetData(backend.InvitableFriend friend, int index) { throw new NotImplementedException("pending"); }
}

public abstract class CurrencyCounter : MonoBehaviour
{
    public AnimTrigger AnimTrigger;
}

public class AnimTrigger : MonoBehaviour
{
    public void TriggerAnim(string trigger) { throw new NotImplementedException("pending"); }
    public void TriggerAnimWhile(string trigger, float interval, Func<bool> condition) { throw new NotImplementedException("pending"); }
    public void Stop() { throw new NotImplementedException("pending"); }
}

public class SlamCounter : CurrencyCounter
{
    public static SlamCounter Instance;
}

public class Vignette : MonoBehaviour
{
    public void UpdateAlpha(float time, AnimationCurve curve) { throw new NotImplementedException("pending"); }
}

public class VendingRig : MonoBehaviour
{
    public static VendingRig Instance;
    public GameObject Caps;
    public GameObject FX;
    public GameObject ExplosionFXRef;
    public int amount;
    public bool IsAnimating;

    public void Purchase(bool isPremium) { throw new NotImplementedException("pending"); }
    public void loadCaps(string[] caps) { throw new NotImplementedException("pending"); }
    public IEnumerator OpenPack() { throw new NotImplementedException("pending"); }
}

public class UnpackingCapsController : MonoBehaviour
{
    public UnityEvent OnAnimationComplete = new UnityEvent();
}

public class UnpackingCapsData : MonoBehaviour
{
    [Serializable] public class CapObjs
    {
        public GameObject CapObject;
        public GameObject FXObject;
    }

    public CapObjs[] CapObjects;

    public void SetAim() { throw new NotImplementedException("pending"); }
}

public class TrophyButtonNotificationController : MonoBehaviour
{
    public void DisplayMissionNotification(bool show) { throw new NotImplementedException("pending"); }
}

public class BattleButtonNotificationController : MonoBehaviour
{
    public void DisplayFreePackNotification(bool show) { throw new NotImplementedException("pending"); }
    public void DisplayPrizePackNotification(bool show) { throw new NotImplementedException("pending"); }
}

public class KioskButtonNotificationController : MonoBehaviour
{
    public void DisplayNewCoinNotification(bool show) { throw new NotImplementedException("pending"); }
    public void DisplayNewCouponNotification(bool show) { throw new NotImplementedException("pending"); }
}

public class KioskItemController : MonoBehaviour
{
    public void Init() { throw new NotImplementedException("pending"); }
}

public struct SlammerFloat
{
    public Quaternion Rotation;

    public void Update(float t) { throw new NotImplementedException("pending"); }
}

public struct CapFloat
{
    public Quaternion Rotation;

    public void Update(float t) { throw new NotImplementedException("pending"); }
}

public class SimpleLoadingBar : MonoBehaviour
{
    public float progress;
}

public class PosToPosGroupMover : MonoBehaviour
{
    public event Action FirstObjectReachTarget;
    public event Action FinishTransition;

    public void MoveObjectsToPosition(Transform[] items, Transform target) { throw new NotImplementedException("pending"); }
}

public class NewTierController : MonoBehaviour
{
    public UnityEvent OnAnimationEnded = new UnityEvent();
}

public class BezierSpline : MonoBehaviour
{
    public Vector3 GetPoint(float t) { throw new NotImplementedException("pending"); }
}

public class MainSceneUIManager : BaseUIManager
{
    public static MainSceneUIManager Instance;
    public bool Inited;
    public CarouselRig carouselRig;

    public void UpdateAllUIElements(bool force) { throw new NotImplementedException("pending"); }
    public void UpdateTrophyNotification(bool show) { throw new NotImplementedException("pending"); }
    public void DeleteMultiplayerAvatars() { throw new NotImplementedException("pending"); }
    public void ResetUI() { throw new NotImplementedException("pending"); }
    public void SetupOverrideUIController(bool overrideUI) { throw new NotImplementedException("pending"); }
    public Button GetButtonByButtonName(string panel, string buttonName) { throw new NotImplementedException("pending"); }
    public RectTransform SpawnTutorialTextPopup(string name, string text, Vector3 position) { throw new NotImplementedException("pending"); }
    public void SpecialUIElementHandler(string panel, string uiName, bool hide, bool highLight) { throw new NotImplementedException("pending"); }
    public void SpecialButtonHandler(string panel, string buttonName, bool enable, bool hide, bool highLight, bool highLightInWorldSpace, Vector3 highLightPosition, Vector3 highLightRotation, Vector3 highLightScale) { throw new NotImplementedException("pending"); }
}

public class UserDataHelper : MonoBehaviour
{
    public class PlayerInfo
    {
        public string ProfileName;
        public Texture2D ProfilePic;
        public int Level;
    }

    public static UserDataHelper Instance;
    public bool EXPTableIsReady;

    public void SetupUserData() { throw new NotImplementedException("pending"); }
    public void ResetStoredPlayerAvatar() { throw new NotImplementedException("pending"); }
    public PlayerInfo GetPlayerById(string id) { throw new NotImplementedException("pending"); }
    public string TrimNameLength(string name, int maxLength) { throw new NotImplementedException("pending"); }
    public int GetLevelRange() { throw new NotImplementedException("pending"); }
    public int GetEXPForLevel(int level) { throw new NotImplementedException("pending"); }
}

public static class Rnd
{
    public static float Range(float power) { throw new NotImplementedException("pending"); }
    public static float Range(float min, float max) { throw new NotImplementedException("pending"); }
    public static Vector3 V3RndPow(float power) { throw new NotImplementedException("pending"); }
    public static float PerlinNoiseRange(float time, float offset, float power) { throw new NotImplementedException("pending"); }
}

public static class Bezier
{
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) { throw new NotImplementedException("pending"); }
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 p5, float t) { throw new NotImplementedException("pending"); }
    public static Vector3 GetPointNoClamp(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) { throw new NotImplementedException("pending"); }
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) { throw new NotImplementedException("pending"); }
}

public class ProfilePicFactory : MonoBehaviour
{
    public static ProfilePicFactory Instance;
    public Sprite FaceSprite;
    public Material FaceMaterial;

    public Color CreateRandomColor(string userId) { throw new NotImplementedException("pending"); }
    public int[] GenertateProfilePicSetup(string userId) { throw new NotImplementedException("pending"); }
}

public static class Anim
{
    public static float PlayWithIntervals(float controller, float duration, int order, AnimationCurve curve, int count) { throw new NotImplementedException("pending"); }
}

public class InvitePopup : BasePopup
{
    public static bool DidShow;
}

public static class DeviceRotation
{
    public static Vector3 Rate() { throw new NotImplementedException("pending"); }
}

public class StorePopup : BasePopup
{
    public void ShowCoins(bool show) { throw new NotImplementedException("pending"); }
    public void ShowCoupons(bool show) { throw new NotImplementedException("pending"); }
    public void ShowSlams(bool show) { throw new NotImplementedException("pending"); }
}

public class PurchaseConfirmationForOutOfSlamPopup : BasePopup
{
    public void SetSlamAmount(int before, int after) { throw new NotImplementedException("pending"); }
}

public class IncomingMatchPopup : BasePopup
{
    public void SetMatchData(backend.PVPInvitation invitation) { throw new NotImplementedException("pending"); }
}

public class StillLockedPopup : BasePopup
{
    public void setDisplayText(int remainingCaps, string setName) { throw new NotImplementedException("pending"); }
}

public class ReferralInstallPopup : BasePopup
{
    public event Action OnPopupClosed;

    public void SetupTexts(int rewardAmount) { throw new NotImplementedException("pending"); }
}

public class InvitationSentPopup : BasePopup
{
    public void SetText(int slams) { throw new NotImplementedException("pending"); }
}

public static class StringLocalizeExtensions
{
    public static string Localize(this string term) { throw new NotImplementedException("pending"); }
}

namespace backend
{
}
