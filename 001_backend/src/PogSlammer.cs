using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The slammer in the player's hand. A touch picks it up, it follows the pointer over the table,
/// and letting go within MaxDistanceFromStack of the stack slams there.
/// </summary>
public class PogSlammer : MonoBehaviour
{
    public static PogSlammer Instance;

    public bool TutorialBlockingInput;
    public bool DisablePlayerInput;
    public bool PlayDemoSlam;
    public float MaxDistanceFromStack = 1f;
    public float SlamStrength = 1f;
    public float HoldHeight = 2f;
    public bool IsAlreadyCollided;
    public bool IsDragging;
    /// <summary>
    /// The tutorial's hand, hidden until PlayDemoSlam shows it; its animation drags the slammer to
    /// the stack and slams.
    /// </summary>
    public DemoHand DemoHand;

    /// <summary>
    /// Each player's slammer, by player id.
    /// </summary>
    private Dictionary<string, Transform> slammers = new Dictionary<string, Transform>();
    private bool isPlayingIntro;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void AddSlammer(string playerId, Transform slammer)
    {
        slammers[playerId] = slammer;
    }

    public void RemoveSlammer(string playerId, Transform slammer)
    {
        Transform current;
        if (slammers.TryGetValue(playerId, out current) && current == slammer)
        {
            slammers.Remove(playerId);
        }
    }

    /// <summary>
    /// Input waits until the intro's animation calls FinishIntro.
    /// </summary>
    public void PlaySlammerIntro(string playerId)
    {
        isPlayingIntro = true;
        slammers[playerId].GetComponent<SlammerIntro>().Play();
    }

    public void FinishIntro()
    {
        isPlayingIntro = false;
    }

    /// <summary>
    /// Shows the slammer the local player has just equipped.
    /// </summary>
    public void SwitchSlammer(string slammerId)
    {
        Transform slammer;
        if (PogsManager.Instance == null || !slammers.TryGetValue(PogsManager.Instance.Players[0].Id, out slammer))
            return;

        SlammerBehaviour behaviour = slammer.GetComponent<SlammerBehaviour>();
        behaviour.SlammerId = slammerId;
        behaviour.OnSetSlammer.Invoke();
    }

    void Update()
    {
        if (PlayDemoSlam)
        {
            PlayDemoSlam = false;
            DemoHand.gameObject.SetActive(true);
        }

        if (DemoHand.IsDragging)
        {
            slammers[PogsManager.Instance.CurrentPlayer.Id].position = DemoHand.DragPosition;
            return;
        }

        if (!canSlam())
        {
            IsDragging = false;
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            IsDragging = true;
        }

        Vector3 point;
        if (!IsDragging || !pointOnTable(out point))
            return;

        Transform slammer;
        if (slammers.TryGetValue(PogsManager.Instance.CurrentPlayer.Id, out slammer))
        {
            slammer.position = point + Vector3.up * HoldHeight;
        }

        if (Input.GetMouseButtonUp(0))
        {
            IsDragging = false;
            Vector3 offset = point - PogsSpawner.Instance.transform.position;
            if (new Vector2(offset.x, offset.z).magnitude <= MaxDistanceFromStack)
            {
                IsAlreadyCollided = false;
                PogsManager.Instance.Slam(point, SlamStrength);
            }
        }
    }

    /// <summary>
    /// No slam while the tutorial or a paused game holds input, or before the match is ready.
    /// </summary>
    bool canSlam()
    {
        return !TutorialBlockingInput && !DisablePlayerInput && !isPlayingIntro && Time.timeScale > 0f
            && PogsManager.Instance != null && PogsManager.Instance.MatchStarted && !PogsManager.Instance.IsSlamming
            && PogsSpawner.Instance != null;
    }

    /// <summary>
    /// Where the ray from the camera through the pointer meets the table the stack stands on.
    /// </summary>
    bool pointOnTable(out Vector3 point)
    {
        Vector3 eye = Camera.main.transform.position;
        Vector3 ray = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1f)) - eye;
        point = eye + ray * ((PogsSpawner.Instance.transform.position.y - eye.y) / ray.y);
        return ray.y < 0f;
    }
}
