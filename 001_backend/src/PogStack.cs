/*
 * Drives one collection set shown as a stack of pog caps and a slammer. SetStackData stores the
 * SetData, unloads earlier textures and starts coroutines that load the slammer artwork and apply
 * per-pog effect materials; Expand or LoadPogTextures later swaps in the real pog artwork. The
 * movement, expand, zoom, hide and equip methods fire Animator triggers and set IsAnimationBusy,
 * which blocks mouse picking in GetSelectedPog and GetSelectedSlammer until AnimationNotBusy runs.
 * Ownership and slammer status come from the UserManager user and decide both grayed-out materials
 * and the PogStackUI counts. Textures loaded from bundles are tracked in lists so ClearAllTextures
 * can unload them before the next set is shown.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using Newtonsoft.Json;
using backend;

public class PogStack : MonoBehaviour
{
    // Constants
    public string INSTANT_EXPAND_STACK_TRIGGER = "InstantFanOut";
    public string INSTANT_CLOSE_STACK_TRIGGER = "InstantFanIn";
    public string INSTANT_HIDE_STACK_TRIGGER = "InstantHide";
    public string INSTANT_SHOW_STACK_TRIGGER = "InstantShow";

    /// <summary>
    /// These trigger names have no default in code, so their values come from the serialized
    /// component; only the four instant triggers above have defaults.
    /// </summary>
    public string MOVE_IN_FROM_LEFT_TRIGGER;
    public string MOVE_IN_FROM_RIGHT_TRIGGER;
    public string MOVE_OUT_TO_LEFT_TRIGGER;
    public string MOVE_OUT_TO_RIGHT_TRIGGER;

    public string EXPAND_STACK_TRIGGER;
    public string CLOSE_STACK_TRIGGER;

    public string HIDE_STACK_TRIGGER;
    public string SHOW_STACK_TRIGGER;

    public string ZOOM_IN_TRIGGER;
    public string ZOOM_OUT_TRIGGER;

    public string SLAMMER_ZOOM_IN_TRIGGER;
    public string SLAMMER_ZOOM_OUT_TRIGGER;

    public string EQUIP_SLAMMER_TRIGGER;
    public string EQUIPED_SLAMMER_TRIGGER;
    public string UNEQUIP_SLAMMER_TRIGGER;
    public string UNLOCK_SLAMMER_TRIGGER;

    /// <summary>
    /// Sound names passed to SoundManager.Play by MoveTo and Close when their playSound argument is
    /// true.
    /// </summary>
    public string MOVE_TO_SOUND = "PogsSlideShort";
    public string CLOSE_STACK_SOUND = "PogsSlideClose";

    // Stack object parts
    public Transform StackUI;
    public Transform slammer;
    public Transform slammerAnimDummy;
    /// <summary>
    /// Cap transforms in display order: pogs[i] shows setData.Pogs[i], and each needs a BoxCollider
    /// for picking and a MeshRenderer with at least two materials, slot 1 holding the artwork.
    /// </summary>
    public Transform[] pogs;
    public Material[] PogMaterials;
    /// <summary>
    /// Instantiated once, on the first slammer load, under slammerAnimDummy; its renderer takes
    /// over showing the slammer and the slammer's own MeshRenderer is disabled.
    /// </summary>
    public Transform SlammerGraphicPrefab;
    /// <summary>
    /// Placeholder put on pogs when a set is first applied and again by ClearPogTextures.
    /// </summary>
    public Texture DefaultTexture;

    // Component reference stores
    public Animator animator;
    private CapsStackController capStackController;
    private ObjectMovement movement;
    private PogStackUI stackUI;

    // Data stores
    private int loading = 0;
    private SetData stackData;
    private List<Texture> pogTextures;
    private List<Texture> slammerTextures;
    private MeshRenderer slammerRenderer;

    public bool IsSlammerZoomingIn
    {
        get { return capStackController.IsSlammerZoomingIn; }
    }

    /// <summary>
    /// loading counts running load coroutines: SetSlammerData and SetPogsData each increment on
    /// start and decrement on every exit path, so true means at least one is still waiting for
    /// textures.
    /// </summary>
    public bool IsLoading
    {
        get { return loading > 0; }
    }

    public bool IsEnabled { get; private set; }

    /// <summary>
    /// Set to true by every animation method in this class; it goes back to false only through
    /// AnimationNotBusy or this public setter, and this class calls AnimationNotBusy only when a
    /// MoveTo finishes or an equip request fails.
    /// </summary>
    public bool IsAnimationBusy { get; set; }

    public bool IsMoving
    {
        get { return movement != null && movement.IsMoving; }
    }

    /// <summary>
    /// Creates the texture tracking lists and caches the sibling components that most later methods
    /// use without a null check.
    /// </summary>
    private void Awake()
    {
        pogTextures = new List<Texture>();
        slammerTextures = new List<Texture>();
        capStackController = GetComponent<CapsStackController>();
        stackUI = GetComponent<PogStackUI>();
        movement = GetComponent<ObjectMovement>();
        animator = GetComponent<Animator>();
    }

    private void Start()
    {
    }

    /// <summary>
    /// Earlier bundle textures are unloaded first, then the slammer load and a pog pass using
    /// DefaultTexture start as coroutines, so pogs get their effect materials with placeholder art
    /// until Expand or LoadPogTextures loads artwork. With updateUI false, the equip layer and the
    /// PogStackUI counts keep their old values.
    /// </summary>
    public void SetStackData(SetData setData, bool updateUI = true)
    {
        stackData = setData;

        SlammerData slammer = PogsDatabase.Instance.GetSlammerFromId(setData.SlammerId);

        ClearAllTextures();

        StartCoroutine(SetSlammerData(slammer));
        StartCoroutine(SetPogsData(setData, true));

        if (updateUI)
        {
            UpdateSlammerEquipState();
            UpdatePogStackUI();
        }
    }

    /// <summary>
    /// Re-applies the stored set, which reloads the slammer and resets pogs to placeholder art;
    /// does nothing while no set Id is stored.
    /// </summary>
    public void RefreshStackData()
    {
        if (String.IsNullOrEmpty(stackData.Id))
        {
            return;
        }

        SetStackData(stackData);
    }

    public SetData GetSetData()
    {
        return stackData;
    }

    /// <summary>
    /// Unloads every tracked slammer and pog texture through AssetBundleManager, then forces a
    /// garbage collection; the lists end up empty, so a second call unloads nothing.
    /// </summary>
    public void ClearAllTextures()
    {
        ClearPogTextures();

        foreach (Texture texture in slammerTextures)
        {
            AssetBundleManager.Instance.UnloadAsset(texture);
        }
        slammerTextures.Clear();

        System.GC.Collect();
    }

    public void ClearPogTextures()
    {
        // Pogs are pointed back at DefaultTexture before their artwork is unloaded, so no renderer
        // keeps referencing an unloaded texture.
        foreach (Transform pog in pogs)
        {
            MeshRenderer pogMeshRenderer = pog.GetComponent<MeshRenderer>();
            pogMeshRenderer.materials[1].mainTexture = DefaultTexture;
        }
        foreach (Texture texture in pogTextures)
        {
            AssetBundleManager.Instance.UnloadAsset(texture);
        }
        pogTextures.Clear();
    }

    public void LoadPogTextures()
    {
        // Loads real artwork for the current set without firing the expand trigger.
        StartCoroutine(SetPogsData(stackData, false));
    }

    /// <summary>
    /// Loads both slammer textures, then applies them only if the current set still uses this
    /// slammer. The graphic is shown inactive when a signed-in user does not own the slammer; with
    /// no user it counts as owned.
    /// </summary>
    private IEnumerator SetSlammerData(SlammerData slammerData)
    {
        loading++;
        if (slammerRenderer == null)
        {
            Transform slammerGraphic = Instantiate(SlammerGraphicPrefab);
            slammerGraphic.parent = slammerAnimDummy.transform;
            slammerGraphic.localScale = Vector3.one;
            slammerGraphic.localPosition = Vector3.zero;
            slammerGraphic.rotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);

            slammerRenderer = slammerGraphic.GetComponent<MeshRenderer>();

            MeshRenderer slammerModelRenderer = slammer.GetComponent<MeshRenderer>();
            slammerModelRenderer.enabled = false;
        }

        Texture artworkTexture = null;
        Texture normalMapTexture = null;

        yield return PogsDatabase.Instance.GetSlammerArtworkTextureFromBundle(slammerData.Id,
            (Texture texture) =>
            {
                artworkTexture = texture;
            });

        yield return PogsDatabase.Instance.GetSlammerNormalMapTextureFromBundle(slammerData.Id,
            (Texture texture) =>
            {
                normalMapTexture = texture;
            });

        // The bundle calls may yield before their callbacks run, so this polls once per frame; if
        // a callback never delivers a texture the coroutine keeps waiting and IsLoading stays
        // true.
        while (artworkTexture == null || normalMapTexture == null)
        {
            yield return null;
        }
        slammerTextures.Add(artworkTexture);
        slammerTextures.Add(normalMapTexture);
        // A load for a set that has since been replaced keeps its textures for the next clear,
        // but leaves the newer set's slammer in place.
        if (slammerData.Id != stackData.SlammerId)
        {
            loading--;
            yield break;
        }

        User user = UserManager.Instance ? UserManager.Instance.User : null;
        bool hasSlammer = user == null || user.Slammers.ContainsKey(slammerData.Id);

        // The normal map is cast to Texture2D for SetSlammerMaterial, so a texture of any other
        // type throws InvalidCastException here.
        SetSlammerMaterial(artworkTexture, (Texture2D) normalMapTexture, !hasSlammer);

        ShowStackUI(true);

        loading--;
    }

    /// <summary>
    /// Builds a fresh material from the renderer's current one and sets the artwork, the normal map
    /// and _IsActive (0 when grayed out, 1 otherwise) on it.
    /// </summary>
    private void SetSlammerMaterial(Texture artwork, Texture2D normalMap, bool grayOut)
    {
        Material material = new Material(slammerRenderer.material);
        material.SetTexture("_BumpMap", normalMap);
        material.SetInt("_IsActive", grayOut ? 0 : 1);
        material.mainTexture = artwork;
        slammerRenderer.material = material;
    }

    /// <summary>
    /// Alpha is a random value in 0..1 on every call, so the same rarity gets a different alpha
    /// each time pog materials are rebuilt.
    /// </summary>
    private Color GetColorFromRarity(int rarity)
    {
        Color color = PogsDatabase.Instance.GetColorFromRarity(rarity);
        color.a = UnityEngine.Random.Range(0.0f, 1.0f);
        return color;
    }

    /// <summary>
    /// Walks setData.Pogs and the pogs array together, stopping at the shorter: with 10 ids and 8
    /// transforms, pogs 0 to 7 are filled. With useDefaultTexture every pog gets DefaultTexture at
    /// once; otherwise each pog's artwork is awaited in turn before its material is set.
    /// </summary>
    private IEnumerator SetPogsData(SetData setData, bool useDefaultTexture)
    {
        loading++;
        User user = UserManager.Instance != null ? UserManager.Instance.User : null;

        for (int i = 0; i < setData.Pogs.Count && i < pogs.Length; i++)
        {
            Transform pogObject = pogs[i];

            string pog = setData.Pogs[i];
            PogData pogData = PogsDatabase.Instance.PogDataLookup[pog];

            Texture artworkTexture = DefaultTexture;
            if (!useDefaultTexture)
            {
                yield return PogsDatabase.Instance.GetPogArtworkTexturesFromBundle(pog,
                (Texture texture) =>
                {
                    artworkTexture = texture;
                });

                while (artworkTexture == null)
                {
                    yield return null;
                }
                // The texture is tracked before the staleness check, so one loaded for a replaced
                // set is still unloaded by the next clear; the loop then stops without touching
                // pogs that now show the newer set.
                pogTextures.Add(artworkTexture);
                if (setData.Id != stackData.Id)
                {
                    break;
                }
            }

            // The material is chosen by matching its name to the pog's Effect; when no material
            // matches, the pog keeps its previous materials.
            foreach (Material mat in PogMaterials)
            {
                if (mat.name == pogData.Effect)
                {
                    // A pog is grayed out only when a signed-in user holds none of it.
                    bool hasPog = user == null || user.GetCapCount(pogData.Id) > 0;
                    SetPogMaterial(mat, artworkTexture, pogObject, GetColorFromRarity(pogData.Rarity), !hasPog);
                    break;
                }
            }
        }

        loading--;
    }

    /// <summary>
    /// Keeps material slot 0 and replaces slot 1 with a copy of the effect material carrying
    /// artwork, rim color and _IsActive; the whole array is assigned back because Unity's materials
    /// getter returns a copy.
    /// </summary>
    private void SetPogMaterial(Material newMaterial, Texture artworkTexture, Transform pogObject, Color rimColor,
        bool grayOut)
    {
        MeshRenderer pogMeshRenderer = pogObject.GetComponent<MeshRenderer>();

        Material[] materials = new Material[2];
        materials[0] = pogMeshRenderer.materials[0]; // Keep cap texture
        materials[1] = new Material(newMaterial);

        // Filter mode is set on the texture itself, so it also affects every other material using
        // it, including DefaultTexture on other pogs.
        artworkTexture.filterMode = FilterMode.Point;
        materials[1].mainTexture = artworkTexture;
        materials[1].color = rimColor;
        materials[1].SetInt("_IsActive", grayOut ? 0 : 1);

        pogMeshRenderer.materials = materials;
    }

    /// <summary>
    /// Shows or hides all pogs, the slammer and the stack UI together and records the state in
    /// IsEnabled.
    /// </summary>
    public void Enable(bool toSet)
    {
        IsEnabled = toSet;

        foreach (Transform pog in pogs)
        {
            pog.gameObject.SetActive(toSet);
        }
        slammer.gameObject.SetActive(toSet);

        ShowStackUI(toSet);
    }

    /// <summary>
    /// A positive direction brings the stack in from the right, otherwise from the left; MoveOut
    /// pairs a positive direction with leaving to the left, so one carousel step passes the same
    /// sign to both stacks.
    /// </summary>
    public void MoveIn(int direction)
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        animator.SetTrigger(direction > 0 ? MOVE_IN_FROM_RIGHT_TRIGGER : MOVE_IN_FROM_LEFT_TRIGGER);

        AnimationBusy();
    }

    public void MoveOut(int direction)
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        animator.SetTrigger(direction > 0 ? MOVE_OUT_TO_LEFT_TRIGGER : MOVE_OUT_TO_RIGHT_TRIGGER);

        AnimationBusy();
    }

    /// <summary>
    /// Moves to location over 0.5 seconds while keeping the current rotation; busy is cleared by
    /// the listener added to OnFinishMovement when the movement ends.
    /// </summary>
    public void MoveTo(Vector3 location, bool playSound = true)
    {
        AnimationBusy();

        movement.ClearMovement();
        movement.OnFinishMovement.AddListener(() => AnimationNotBusy());
        movement.SetMovement(location, transform.rotation, 0.5f);

        if (playSound)
        {
            SoundManager.Instance.Play(MOVE_TO_SOUND);
        }
    }

    /// <summary>
    /// Starts loading real pog artwork and fires the expand trigger in the same frame, so the
    /// fan-out can begin while textures are still arriving.
    /// </summary>
    public void Expand()
    {
        StartCoroutine(SetPogsData(stackData, false));

        animator.SetTrigger(EXPAND_STACK_TRIGGER);

        AnimationBusy();
    }

    /// <summary>
    /// The instant variants set cap-face visibility before firing their trigger; InstantExpand
    /// hides faces by default and InstantClose shows them.
    /// </summary>
    public void InstantExpand(bool isCapHidden = true)
    {
        SetCapFaceHidden(isCapHidden);
        AnimationBusy();
        animator.SetTrigger(INSTANT_EXPAND_STACK_TRIGGER);
    }

    public void Close(bool playSound = true)
    {
        animator.SetTrigger(CLOSE_STACK_TRIGGER);

        if (playSound)
        {
            SoundManager.Instance.Play(CLOSE_STACK_SOUND);
        }
        AnimationBusy();
    }

    public void InstantClose(bool isCapHidden = false)
    {
        SetCapFaceHidden(isCapHidden);
        AnimationBusy();
        animator.SetTrigger(INSTANT_CLOSE_STACK_TRIGGER);
    }

    public void Hide()
    {
        animator.SetTrigger(HIDE_STACK_TRIGGER);

        AnimationBusy();
    }

    public void Show()
    {
        animator.SetTrigger(SHOW_STACK_TRIGGER);
        ShowStackUI(true);

        AnimationBusy();
    }

    public void InstantHide()
    {
        AnimationBusy();
        animator.SetTrigger(INSTANT_HIDE_STACK_TRIGGER);
    }

    public void InstantShow()
    {
        AnimationBusy();
        animator.SetTrigger(INSTANT_SHOW_STACK_TRIGGER);
    }

    /// <summary>
    /// The controller is told which cap zooms before the trigger fires.
    /// </summary>
    public void ZoomIn(int capIndex)
    {
        if (capStackController == null)
        {
            capStackController = GetComponent<CapsStackController>();
        }
        capStackController.ZoomingObjectIndex = capIndex;

        animator.SetTrigger(ZOOM_IN_TRIGGER);

        AnimationBusy();
    }

    /// <summary>
    /// Also clears that cap's new marker through SetNewCap(capIndex, false) before zooming out.
    /// </summary>
    public void ZoomOut(int capIndex)
    {
        capStackController.ZoomingObjectIndex = capIndex;
        capStackController.SetNewCap(capIndex, false);
        animator.SetTrigger(ZOOM_OUT_TRIGGER);

        AnimationBusy();
    }

    public void SetCapFaceHidden(bool isHidden)
    {
        capStackController.HideCapFaces(isHidden);
    }

    public void SetCapFaceShownAnimated()
    {
        capStackController.ShowCapFacesAnimated();
    }

    /// <summary>
    /// capIndex indexes stackData.Pogs directly, so it must lie in 0..Count-1.
    /// </summary>
    public string GetCapName(int capIndex)
    {
        return PogsDatabase.Instance.GetPogName(stackData.Pogs[capIndex]);
    }

    public string GetSlammerName()
    {
        return PogsDatabase.Instance.GetSlammerName(stackData.SlammerId);
    }

    public string GetSetArtistName()
    {
        return PogsArtistData.Instance.GetSetArtistName(stackData.Id);
    }

    public void SlammerZoomIn()
    {
        if (capStackController == null)
        {
            capStackController = GetComponent<CapsStackController>();
        }
        animator.SetTrigger(SLAMMER_ZOOM_IN_TRIGGER);

        AnimationBusy();
    }

    public void SlammerZoomOut()
    {
        animator.SetTrigger(SLAMMER_ZOOM_OUT_TRIGGER);

        AnimationBusy();
    }

    /// <summary>
    /// Compares the set's slammer id string with the user's SlammerID converted to a string; false
    /// when there is no user.
    /// </summary>
    public bool IsSlammerEquipped()
    {
        if (UserManager.Instance == null || UserManager.Instance.User == null)
        {
            return false;
        }
        return stackData.SlammerId == UserManager.Instance.User.SlammerID.ToString();
    }

    public bool CanUnlockSlammer()
    {
        if (UserManager.Instance == null || UserManager.Instance.User == null)
        {
            return false;
        }
        SlammerStatus status = UserManager.Instance.User.GetSlammerStatus(stackData.SlammerId);
        return status == SlammerStatus.Locked;
    }

    public bool IsSlammerUnlocked()
    {
        if (UserManager.Instance == null || UserManager.Instance.User == null)
        {
            return false;
        }
        SlammerStatus status = UserManager.Instance.User.GetSlammerStatus(stackData.SlammerId);
        return status == SlammerStatus.Available || status == SlammerStatus.Equipped;
    }

    /// <summary>
    /// Animator layer 1 gets weight 1 while this set's slammer is equipped and 0 otherwise; with no
    /// UserManager the weight is left unchanged.
    /// </summary>
    public void UpdateSlammerEquipState()
    {
        if (UserManager.Instance == null)
        {
            return;
        }

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (IsSlammerEquipped())
        {
            animator.SetLayerWeight(1, 1.0f);
        }
        else
        {
            animator.SetLayerWeight(1, 0.0f);
        }
    }

    /// <summary>
    /// Pushes owned and total counts, unlock state and the number of New caps to PogStackUI; with
    /// no user the set reads as locked with 0 owned.
    /// </summary>
    public void UpdatePogStackUI()
    {
        int total;
        int owned = GetNumberOfPogsOwned(out total);

        bool isUnlocked = false;
        if (UserManager.Instance != null && UserManager.Instance.User != null)
        {
            SlammerStatus status = UserManager.Instance.User.GetSlammerStatus(stackData.SlammerId);
            isUnlocked = status == SlammerStatus.Available || status == SlammerStatus.Equipped;
        }

        stackUI.SetData(owned, total, isUnlocked, GetNotificationCount());
    }

    /// <summary>
    /// Reports false at once when there is no UserManager or the user does not own the slammer.
    /// Otherwise PVP availability is switched off during the request and back on in both result
    /// branches; on failure busy is cleared, on success it stays set and the callback runs after
    /// the slammer switch and the controller's equip step.
    /// </summary>
    public void SetCurrentSlammer(Action<bool> callback)
    {
        if (UserManager.Instance == null || !HasSlammer())
        {
            callback(false);
            return;
        }
        UserManager.Instance.User.PVP.IsAvailable = false;

        AnimationBusy();

        UserManager.Instance.User.EquipSlammer(stackData.SlammerId, (result) =>
        {
            if (result)
            {
                if (PogSlammer.Instance != null)
                {
                    PogSlammer.Instance.SwitchSlammer(stackData.SlammerId);
                }
                capStackController.EquipSlammer();
                callback(true);

                UserManager.Instance.User.PVP.IsAvailable = true;
            }
            else
            {
                AnimationNotBusy();
                callback(false);

                UserManager.Instance.User.PVP.IsAvailable = true;
            }
        });
    }

    public void UnlockSlammer()
    {
        animator.SetTrigger(UNLOCK_SLAMMER_TRIGGER);

        AnimationBusy();
    }

    public bool HasSlammer()
    {
        if (UserManager.Instance == null || UserManager.Instance.User == null)
        {
            return false;
        }
        return UserManager.Instance.User.Slammers.ContainsKey(stackData.SlammerId);
    }

    /// <summary>
    /// Casts a mouse ray against each pog's BoxCollider in array order and returns the first index
    /// hit, so where colliders overlap the lower index wins; -1 while busy or when nothing is hit.
    /// The ray length passed is the squared distance from the ray origin to the pog.
    /// </summary>
    public int GetSelectedPog()
    {
        if (IsAnimationBusy)
        {
            return -1;
        }

        // Return the index of the pog first selected at mouse position
        for (int i = 0; i < pogs.Length; i++)
        {
            Transform currentPog = pogs[i];

            Ray screenPointRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            BoxCollider currentPogCollider = currentPog.GetComponent<BoxCollider>();

            RaycastHit hit;
            if (currentPogCollider.Raycast(screenPointRay, out hit,
                Vector3.SqrMagnitude(currentPog.position - screenPointRay.origin)))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Picks only when not busy and the slammer status is Available or Equipped; the ray test is
    /// the same as in GetSelectedPog.
    /// </summary>
    public bool GetSelectedSlammer()
    {
        if (IsAnimationBusy || !IsSlammerUnlocked())
        {
            return false;
        }

        // Return whether slammer was selected or not
        Ray screenPointRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        BoxCollider currentSlammerCollider = slammer.GetComponent<BoxCollider>();

        RaycastHit hit;
        if (currentSlammerCollider.Raycast(screenPointRay, out hit,
            Vector3.SqrMagnitude(slammer.position - screenPointRay.origin)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// totalPogs is the set size whenever Pogs is non-null, even when there is no user and the
    /// owned count is 0; with 8 ids of which the user holds 5, the method returns 5 with total 8.
    /// </summary>
    public int GetNumberOfPogsOwned(out int totalPogs)
    {
        if (stackData.Pogs == null)
        {
            totalPogs = 0;
            return 0;
        }

        int count = 0;
        totalPogs = stackData.Pogs.Count;

        if (UserManager.Instance == null)
        {
            return 0;
        }

        User user = UserManager.Instance.User;
        if (user == null)
        {
            return 0;
        }

        foreach (string pogId in stackData.Pogs)
        {
            if (user.GetCapCount(pogId) > 0)
            {
                count++;
            }
        }
        return count;
    }

    public int GetNotificationCount()
    {
        return CountCapsByStatus(status => status == CapStatus.New);
    }

    public int GetTotalUnlockedCapsCount()
    {
        return CountCapsByStatus(status => status == CapStatus.New || status == CapStatus.Normal);
    }

    /// <summary>
    /// Shared counter behind GetNotificationCount (New only) and GetTotalUnlockedCapsCount (New or
    /// Normal); returns 0 without a user or a pog list.
    /// </summary>
    private int CountCapsByStatus(Predicate<CapStatus> condition)
    {
        if (UserManager.Instance == null || UserManager.Instance.User == null || stackData.Pogs == null)
        {
            return 0;
        }

        int count = 0;
        foreach (string pogId in stackData.Pogs)
        {
            if (condition(UserManager.Instance.User.GetCapStatus(pogId)))
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Index i of stackData.Pogs is passed straight to the controller as the cap index for both the
    /// count label and the new marker.
    /// </summary>
    public void UpdatePogsCount()
    {
        if (UserManager.Instance == null)
        {
            return;
        }

        User user = UserManager.Instance.User;
        if (user == null)
        {
            return;
        }

        for (int i = 0; i < stackData.Pogs.Count; i++)
        {
            string pogId = stackData.Pogs[i];
            SetCount(i, user.GetCapCount(pogId));
            CapStatus capStatus = UserManager.Instance.User.GetCapStatus(pogId);
            SetNewIcon(i, capStatus == CapStatus.New);
        }
    }

    private void SetCount(int capIndex, int count)
    {
        if (capStackController == null)
        {
            capStackController = GetComponent<CapsStackController>();
        }
        capStackController.SetNumberCapsUIText(capIndex, count);
    }

    private void SetNewIcon(int capIndex, bool isNew)
    {
        if (capStackController == null)
        {
            capStackController = GetComponent<CapsStackController>();
        }
        capStackController.SetNewCap(capIndex, isNew);
    }

    public void AnimationBusy()
    {
        IsAnimationBusy = true;
    }

    public void AnimationNotBusy()
    {
        IsAnimationBusy = false;
    }

    public void ShowStackUI(bool show)
    {
        StackUI.gameObject.SetActive(show);
    }

    public bool CanEquipSlammer()
    {
        return !IsSlammerEquipped() && HasSlammer() && IsSlammerUnlocked();
    }

    /// <summary>
    /// Set and slammer ids are parsed as ints, so a non-numeric id throws FormatException.
    /// </summary>
    public void RecordSetTapped()
    {
        if (ATManager.Instance == null || UserManager.Instance == null || UserManager.Instance.User == null)
        {
            return;
        }

        ATManager.Instance.RecordCollectionSetTapped(
            int.Parse(stackData.Id),
            UserManager.Instance.User.Tier,
            int.Parse(stackData.SlammerId),
            IsSlammerUnlocked(),
            GetNotificationCount(),
            GetTotalUnlockedCapsCount());
    }

    public void RecordSlammerTapped()
    {
        if (ATManager.Instance == null || UserManager.Instance == null || GlobalDataManager.Instance == null)
        {
            return;
        }

        GlobalData.Slammer slammer = GlobalDataManager.Data.GetSlammerBySetID(int.Parse(stackData.Id));

        ATManager.Instance.RecordCollectionSlammerTapped(slammer, IsSlammerUnlocked(), GetTotalUnlockedCapsCount());
    }

    public void RecordCapTapped(int capIndex)
    {
        if (ATManager.Instance == null || UserManager.Instance == null || GlobalDataManager.Instance == null)
        {
            return;
        }

        string capId = stackData.Pogs[capIndex];
        // Cap ids are used as 1-based positions in GlobalData Caps, so id "1" reads Caps[0]; the
        // cap is reported as new when the user does not have it or its status is still New.
        GlobalData.Cap cap = GlobalDataManager.Data.Caps[int.Parse(capId) - 1];

        CapStatus capStatus = UserManager.Instance.User.GetCapStatus(capId);
        ATManager.Instance.RecordCollectionCapTapped(cap, capStatus == CapStatus.DoesntHave || capStatus == CapStatus.New);
    }
}
