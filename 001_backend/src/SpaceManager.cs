/*
 * Keeps a graph of named spaces linked left and right, each tied to a camera location and carrying
 * enter, exit and camera-stop events. Start indexes the serialized spaces by id and enters
 * DefaultSpace. A change updates CurrentSpace and PreviousSpace and sends the main camera's
 * CameraMovement there if needed. It then fires the change, exit and enter events, and a coroutine
 * blocks input with a popup until the camera stops.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class SpaceManager : MonoBehaviour
{
    [System.Serializable]
    public class Space
    {
        public string SpaceId;
        public string CameraId;
        public string LeftSpace;
        public string RightSpace;

        public UnityEvent OnEnterSpace;
        public UnityEvent OnExitSpace;
        public UnityEvent OnCameraStop;
    }

    public static SpaceManager Instance;
    public Space[] Spaces;
    public string DefaultSpace;
    public UnityEvent OnSpaceChanged;

    Dictionary<string, Space> SpacesLookup;

    public Space CurrentSpace { get; private set; }
    public Space PreviousSpace { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        SpacesLookup = new Dictionary<string, Space>();

        foreach (Space space in Spaces)
        {
            // Dictionary.Add throws on a repeated SpaceId, so ids must be unique.
            SpacesLookup.Add(space.SpaceId, space);
        }

        // Setting the property directly fires no OnEnterSpace for the starting space.
        CurrentSpace = SpacesLookup[DefaultSpace];
    }

    public void MoveRight()
    {
        if (IsCameraMoving())
        {
            return;
        }

        // Calls the Space overload directly, so unlike the string overload it skips the
        // achievement save and the same-space check. A missing neighbour id throws
        // KeyNotFoundException.
        ChangeSpace(SpacesLookup[CurrentSpace.RightSpace]);
    }

    public void MoveLeft()
    {
        if (IsCameraMoving())
        {
            return;
        }

        ChangeSpace(SpacesLookup[CurrentSpace.LeftSpace]);
    }

    public bool IsCameraMoving()
    {
        CameraMovement cameraMovement = Camera.main.GetComponent<CameraMovement>();

        return cameraMovement.IsMoving;
    }

    public void ChangeSpace(string space)
    {
        // Save Achievement progression when user exits space
        if (AchievementManager.GetInstance() != null)
        {
            AchievementManager.GetInstance().SaveAndUnlockAchievement(AchievementEventDefinition.EventDataType.SlammerCount);
        }

        if (space != this.CurrentSpace.SpaceId)
        {
            ChangeSpace(this.SpacesLookup[space]);
        }
        else
        {
            Debug.Log("<color=red>You're at the same space</color>");
        }
    }

    public void ChangeSpace(Space space)
    {
        // State is updated before any event fires, so listeners read the new CurrentSpace and
        // PreviousSpace.
        PreviousSpace = CurrentSpace;
        CurrentSpace = space;

        CameraMovement cameraMovement = Camera.main.GetComponent<CameraMovement>();

        // When the camera is already at or heading to this CameraId, no coroutine runs and
        // OnCameraStop is not raised for this change.
        if (!cameraMovement.IsAlreadyAtOrMovingTo(this.CurrentSpace.CameraId))
        {
            cameraMovement.ChangeLocation(this.CurrentSpace.CameraId);
            StartCoroutine(ChangeCameraRoutine());
        }

        OnSpaceChanged.Invoke();

        PreviousSpace.OnExitSpace.Invoke();
        CurrentSpace.OnEnterSpace.Invoke();

        if (ATManager.Instance != null)
        {
            ATManager.Instance.RecordSpaceChanged();
        }
    }

    IEnumerator ChangeCameraRoutine()
    {    
        if (PopupManager.Instance != null)
        {
            PopupManager.Instance.SpawnPopup("EmptyPopup", false, true, false);
        }

        CameraMovement cameraMovement = Camera.main.GetComponent<CameraMovement>();

        // Polls every half second, so OnCameraStop can fire up to 0.5 s after the camera stops. It
        // goes to whatever CurrentSpace is at that moment.
        while (cameraMovement.IsMoving)
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (PopupManager.Instance != null)
        {
            PopupManager.Instance.SpecialClosePopup("EmptyPopup");
        }

        CurrentSpace.OnCameraStop.Invoke();
    }
}
