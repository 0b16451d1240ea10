/*
 * Lays out a fanned stack of caps and a slammer from public controller floats, which an Animator
 * is expected to drive. Update first turns each cap's Aim, then moves each cap from Init toward
 * Aim, then zooms the selected cap to the screen centre and fades number labels. LateUpdate then
 * zooms the slammer the same way. The zoom and slammer flags that choose between the in and out
 * curves are set by animation-event methods. Number labels are created on demand, kept in
 * capsNumberUI by cap index and follow their caps' Aim transforms.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CapsStackController : MonoBehaviour
{
	public GameObject Slammer;
	public Transform SlammerPosition;

    public UICap[] UICaps;

    public float Randomness;

    public Camera Cam;

    [Range(0, 1)]
    public float FanController;
	public float duration = 0;
    public int ZoomingObjectIndex;
    [Range(0, 1)]
    public float HideCapsFaceController;
    [Range(0, 1)]
    public float ZoomControl;
    [Range(0, 1)]
    public float SlammerZoomControl;
    public float DistanceToCam;

    public AnimationCurve FanOutCurve;
    public AnimationCurve FanInCurve;
    public AnimationCurve ZoomInCurve;
    public AnimationCurve ZoomOutCurve;

    public float EquipController;

    public GameObject NumberOfCapsPrefab;
    public float NumberUIController;

    /// <summary>
    /// One label per cap, indexed like UICaps; its fixed size of 12 assumes UICaps has no more than
    /// 12 entries.
    /// </summary>
    private GameObject[] capsNumberUI = new GameObject[12];
    /// <summary>
    /// World-space offset that places each label up and to the side of its cap's Aim.
    /// </summary>
    private Vector3 numberUIOffset = new Vector3(1.3f, 0.5f, 1.3f);

    private bool zoomingIn;

    private bool slammerZoomingIn;

	public bool IsSlammerZoomingIn {
		get {
			return slammerZoomingIn;
		}
	}

    private CapFloat capFloat;
    private SlammerFloat slammerFloat;
    private bool capsNumberUIEnabled;

    private GameObject CapsCollectionUI;
	public Image DarkScreen;

	void Start ()
    {
	    // Cam and DarkScreen are replaced here whatever the inspector held, so the zoom code needs
	    // Start to have run and both lookups to succeed.
	    Cam = Camera.main;
        CapsCollectionUI = GameObject.FindGameObjectWithTag("CollectionCapsUI");
		DarkScreen = GameObject.FindGameObjectWithTag("DarkScreen").GetComponent<Image>();
	}

	void Update ()
    {
		// Only the fan value is clamped; HideCapsFaceController is passed on unclamped.
		var controller = Mathf.Clamp01(FanController);
       
        // Aims are turned before the caps are lerped toward them, so caps follow this frame's Aim
        // rotation.
        UpdateCapsAimRotation( HideCapsFaceController);
        UpdateUICapsTransform(controller);

        if (capsNumberUIEnabled)
        {
            for (int i = 0; i < UICaps.Length; i++)
            {
                capsNumberUI[i].transform.position = UICaps[i].Aim.position+ numberUIOffset;
            }
        }

        if (ZoomControl > 0) //zoom in/out
        {
            // The dark overlay alpha is ZoomControl*0.79-0.1, clamped: ZoomControl 1 gives 0.69,
            // 0.5 gives 0.295, and anything below about 0.127 gives 0.
            var darkenerControler = Mathf.Clamp01(ZoomControl*0.79f-0.1f);
			DarkScreen.material.color = new Color(0,0,0, darkenerControler);
            capFloat.Update(ZoomControl);
            // This runs after UpdateUICapsTransform, so for the zoomed cap it overrides the fan
            // layout written earlier in the same frame.
            UICaps[ZoomingObjectIndex].Cap.transform.rotation = capFloat.Rotation;
            // The target is the screen centre at DistanceToCam depth, and the unclamped lerp lets
            // the curve overshoot; zoomingIn picks the in or out curve.
            UICaps[ZoomingObjectIndex].Cap.transform.position = Vector3.LerpUnclamped(UICaps[ZoomingObjectIndex].Aim.position,
                Cam.ScreenToWorldPoint(new Vector3(Cam.pixelWidth / 2, Cam.pixelHeight / 2, DistanceToCam)), zoomingIn ? ZoomInCurve.Evaluate(ZoomControl) : ZoomOutCurve.Evaluate(ZoomControl));
        }
        if (ZoomControl > 1)
        {
            // Once ZoomControl goes past 1, capFloat gets a second update with 1 in the same
            // frame.
            capFloat.Update(1f);
        }
        if (capsNumberUIEnabled)
        {
            for (int i = 0; i < UICaps.Length; i++)
            {
                // One alpha fades both the label text and its first child Image, the same child
                // that SetNewCap shows or hides.
                var numberAlpha = Mathf.Clamp01(NumberUIController);
                capsNumberUI[i].GetComponent<Text>().color = new Color(1, 1, 1, numberAlpha);
                Image numberBackground = capsNumberUI[i].transform.GetChild(0).GetComponent<Image>();
                numberBackground.color = new Color(1, 1, 1, numberAlpha);
            }
        }
    }

    /// <summary>
    /// Running after Update means that when both zoom controls are positive, the slammer's overlay
    /// alpha is the one left for the frame.
    /// </summary>
    void LateUpdate()
    {
        if (SlammerZoomControl > 0)
        {
            var darkenerControler = Mathf.Clamp01(SlammerZoomControl * 0.79f - 0.1f);
			DarkScreen.material.color = new Color(0, 0, 0, darkenerControler);
            slammerFloat.Update(SlammerZoomControl);
            Slammer.transform.rotation = slammerFloat.Rotation;
            Slammer.transform.position = Vector3.LerpUnclamped(SlammerPosition.position,
                Cam.ScreenToWorldPoint(new Vector3(Cam.pixelWidth / 2, Cam.pixelHeight / 2, DistanceToCam)), slammerZoomingIn ? ZoomInCurve.Evaluate(SlammerZoomControl) : ZoomOutCurve.Evaluate(SlammerZoomControl));
        }
    }



    private void UpdateUICapsTransform(float fanValue)
    {
        foreach (var uiCap  in UICaps)
        {
			// Each cap's progress is offset by its Order through Anim.PlayWithIntervals, and its
			// scale shrinks from (1.4,1,1.4) to (1.1,1,1.1) as it reaches Aim.
			var percentage = Anim.PlayWithIntervals(fanValue, duration, uiCap.Order, FanOutCurve, UICaps.Length);
			uiCap.Cap.transform.position = Vector3.Lerp(uiCap.Init.position, uiCap.Aim.position, percentage);
			uiCap.Cap.transform.rotation = Quaternion.Lerp(uiCap.Init.rotation, uiCap.Aim.rotation, percentage);
			uiCap.Cap.transform.localScale = Vector3.Lerp(new Vector3(1.4f, 1f, 1.4f), new Vector3(1.1f, 1f, 1.1f), percentage);
        }
    }

    private void UpdateCapsAimRotation(float controller)
    {
        // Aims turn from a side pose (0,-180,0) to a centre pose (0,-180,180); here the fixed
        // duration is 0.5 and the order is the array position, not the Order field.
        var rotationToCenter = Quaternion.Euler(new Vector3(0, -180, 180));
        var rotationToSide = Quaternion.Euler(new Vector3(0, -180, 0));

		var order = 0;
		foreach(var uiCap in UICaps)
		{
			var percentage = Anim.PlayWithIntervals(controller, 0.5f, order, FanInCurve, UICaps.Length);
			uiCap.Aim.transform.localRotation = Quaternion.Lerp(rotationToSide, rotationToCenter, percentage);
			order++;
		}

    }

    public void HideCapFaces(bool isHidden)
    {
        // These triggers need an Animator on the same GameObject, which every animator method here
        // fetches with GetComponent.
        if(isHidden)
            GetComponent<Animator>().SetTrigger("HideCapsInstantly");
        else
            GetComponent<Animator>().SetTrigger("ShowCapsInstantly");
    }

    public void ShowCapFacesAnimated()
    {
        GetComponent<Animator>().SetTrigger("ShowCapsSlow");
    }

    public void EquipSlammer()
    {
        Animator animator = GetComponent<Animator>();
        // Animator layer 1 is fully weighted before the trigger fires, and UnequipSlammer sets its
        // weight back to 0.
        animator.SetLayerWeight(1, 1);
        animator.SetTrigger("EquipSlammer");
    }

    public void UnequipSlammer()
    {
        GetComponent<Animator>().SetLayerWeight(1, 0);
    }

    public void EnableNumberCapsUI()
    {
        // This guard stops a second call from creating duplicate labels and overwriting the
        // references in capsNumberUI.
        if (capsNumberUIEnabled)
            return;

        capsNumberUIEnabled = true;

        for (int i = 0; i < UICaps.Length; i++)
        {
            GameObject go = Instantiate(NumberOfCapsPrefab);
            // Parenting without keeping world values uses the parent's space, and then the world
            // position is set directly from the Aim.
            go.transform.SetParent(CapsCollectionUI.transform, false);
            go.transform.position = UICaps[i].Aim.position+numberUIOffset;
            go.transform.localRotation = Quaternion.Euler(0, 0, 0);
            go.transform.localScale = Vector3.one;
            capsNumberUI[i] = go;
        }

        var pogStack = GetComponent<PogStack>();
        // The PogStack on this object is asked to refresh only after every label exists.
        pogStack.UpdatePogsCount();

    }

    public void DisableNumberCapsUI()
    {
        capsNumberUIEnabled = false;
        for (int i = 0; i < UICaps.Length; i++)
        {
            // The destroyed references stay in the array, and capsNumberUIEnabled is false, so
            // Update stops touching them until labels are made again.
            Destroy(capsNumberUI[i]);
        }
    }

    #region AnimationEventsMethods

    /// <summary>
    /// These methods are animation events; the two flags choose between ZoomInCurve and
    /// ZoomOutCurve for the cap and the slammer.
    /// </summary>
    void IsZoomingIn()
    {
        zoomingIn = true;
    }

    void IsZoomingOut()
    {
        zoomingIn = false;
    }

    void SlammerIsZoomingIn()
    {
        slammerZoomingIn = true;
    }

    void SlammerIsZoomingOut()
    {
        slammerZoomingIn = false;
    }

    void IsFannignOut()
    {

    }

    void IsFanningIn()
    {

    }

    public void SetNumberCapsUIText(int capIndex, int count)
    {
        Text t = capsNumberUI[capIndex].GetComponent<Text>();
        // For example, a count of 3 shows as "x3"; the label must already exist through
        // EnableNumberCapsUI.
        t.text = "x" + count;
    }

    public void SetNewCap(int capIndex, bool isNew)
    {
        Transform t = capsNumberUI[capIndex].transform.GetChild(0);
        t.gameObject.SetActive(isNew);
    }

    public void UnlockSlammerAnimEvent()
    {
        GetComponent<Animator>().SetTrigger("Unlocked");
        // Setting the weight of Animator layer 2 to 0 removes the lock layer's effect once the
        // slammer is unlocked.
        GetComponent<Animator>().SetLayerWeight(2, 0);
    }

    /// <summary>
    /// Layer 2 is weighted in only while the slammer is locked, and then PogStack.CanUnlockSlammer
    /// chooses between the ReadyForUnlock and Locked triggers.
    /// </summary>
    public void LockSlammerAnimEvent()
    {
        PogStack ps = GetComponent<PogStack>();

        bool isSlammerUnlocked = ps.IsSlammerUnlocked();
        bool canUnlockSlammer = ps.CanUnlockSlammer();

        Animator anim = GetComponent<Animator>();

        if (isSlammerUnlocked)
        {
            anim.SetLayerWeight(2, 0);
        }
        else
        {
            anim.SetLayerWeight(2, 1);

            if (canUnlockSlammer)
            {
                anim.SetTrigger("ReadyForUnlock");
            }
            else
            {
                anim.SetTrigger("Locked");
            }
        }
    }

    void OnboardingSlammerEquipped()
    {
        TutorialManager.Instance.GetComponent<Animator>().SetTrigger("OnboardingSlammerEquipped");
    }


    #endregion


    #region Structs

    [System.Serializable]
    public struct UICap
    {
        /// <summary>
        /// Cap is the object that moves, Init and Aim are the start and end of its fan path, and
        /// Order staggers it in the fan-out.
        /// </summary>
        public GameObject Cap;
        public Transform Init;
        public Transform Aim;
        public TextMesh Count;
        public int Order;
    }
    #endregion
}
