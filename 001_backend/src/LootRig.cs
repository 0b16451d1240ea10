/*
 * Plays the pack-opening sequence: it spawns a pack at StartPoint, loads artwork for each received
 * cap into a caps object at OpenPoint, moves the pack along two cubic Bezier segments (start to
 * show, then show to open), and reveals the caps one by one on tap or timeout. Show starts
 * ShowRoutine, which waits until every SetCapGraphics coroutine has decremented the loading
 * counter before it runs mainShow. mainShow runs showingCaps inside it, and each of the two raises
 * the animating counter while it runs. At the end the popup canvas and camera location are
 * restored, and cleanUp destroys the FX, the pack, the caps and this rig's own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using backend;

public class LootRig : MonoBehaviour {
    /*---------------------------------------Public--------------------------------------*/

    public static LootRig Instance;
    /// <summary>
    /// Each curve remaps the linear 0..1 progress of its leg into the parameter handed to
    /// Bezier.GetPointNoClamp, which sets the easing of the motion.
    /// </summary>
    public AnimationCurve StartToShowAnimCurve, ShowToOpenAnimCurve;

    /// <summary>
    /// Indexed by rarity - 1 in SetCapGraphics, so rarity 1 uses element 0 and a rarity of r needs
    /// at least r entries.
    /// </summary>
    [Space(20)]
    [Header("Rarity FX Materials")]
    public Material[] RarityFXMats;
    /// <summary>
    /// Indexed the same way as RarityFXMats: rarity 3 copies element 2.
    /// </summary>
    [Header("Rarity Materials")]
    public Material[] RarityMats;

    [Space(20)]
    public Transform StartPoint;
    /// <summary>
    /// ShowPoint ends the first leg and starts the second; OpenPoint ends the second and is also
    /// where the caps object spawns.
    /// </summary>
    public Transform ShowPoint, OpenPoint;

    /// <summary>
    /// Inner control points of the start-to-show Bezier; they shape the path but the pack does not
    /// pass through them.
    /// </summary>
    public Transform StartShowTangent1, StartShowTangent2;
    public Transform ShowOpenTangent1, ShowOpenTangent2;

    [Space(20)]
    public GameObject PackRef;
    /// <summary>
    /// The instantiated UnpackingCapsRef must carry UnpackingCapsData with one CapObjects entry per
    /// received cap, and an Animator on a child.
    /// </summary>
    public GameObject UnpackingCapsRef, ExplosionFXRef;
    /*---------------------------------------Private--------------------------------------*/
    GameObject But;

    /// <summary>
    /// Seconds per leg; each frame adds deltaTime / duration / timeScale to the progress, so at 60
    /// fps with the default 2 the first leg takes about 120 frames.
    /// </summary>
    public float StartToShowTime = 2, ShowToOpenTime = 1;

    /// <summary>
    /// TapWaitingTime is the longest wait, in seconds, before showingCaps flips the next cap
    /// without input.
    /// </summary>
    public float ShowPause = 1, AfterOpenPause = 1, TapWaitingTime = 3;
    /// <summary>
    /// Incremented by mainShow and showingCaps while they run, and read through IsAnimating.
    /// </summary>
    int animating = 0;
    /// <summary>
    /// One count per SetCapGraphics coroutine that is still waiting for its texture; ShowRoutine
    /// waits for it to reach zero.
    /// </summary>
    int loading = 0;
    int ready = 0;
    /// <summary>
    /// Number of line segments drawn per curve in the editor view.
    /// </summary>
    public float GizmoPrecision = 30;
    RenderTexture screenTex;

    public float DistaceToCamUnpack;
    RawImage screen;

    GameObject pack;
    [HideInInspector]
    public GameObject Caps, FX;
    /// <summary>
    /// Kept so showingCaps can read the id of cap i from index i - 1.
    /// </summary>
    string[] capsIds;

    /// <summary>
    /// Collected as textures arrive, so ClearTextureCache can release them through
    /// AssetBundleManager.
    /// </summary>
    readonly List<Texture> loadedTextures = new List<Texture>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Unity compares a destroyed object equal to null, so this stays true until cleanUp destroys
    /// the rig.
    /// </summary>
    public static bool IsShowing
    {
        get { return Instance!=null; }
    }

    public bool IsAnimating {
        get { return animating > 0; }
    }

    public bool IsLoading {
        get { return loading > 0;}
    }

    public bool IsPack
    {
        get { return pack!=null;}
    }

    /// <summary>
    /// Returns at once; the whole sequence runs as a coroutine on this component.
    /// </summary>
    public void Show(string packType, string[] receivedCaps)
    {
        StartCoroutine(ShowRoutine(packType, receivedCaps));
    }

    /// <summary>
    /// Cap loading starts before the wait, so the textures load in parallel. A pack type of
    /// "free_pack" gets SetMat(false, false) and any other type gets SetMat(true, true). With an
    /// empty receivedCaps array, loading stays 0 and mainShow starts without waiting.
    /// </summary>
    IEnumerator ShowRoutine(string packType, string[] receivedCaps)
    {
        pack = (GameObject)Instantiate(PackRef, StartPoint.position, Quaternion.Euler(new Vector3(0, 90, 0)));
        LoadCaps(receivedCaps);
        if (packType == "free_pack")
        {
            pack.GetComponent<PackExplodingHelper>().SetMat(false, false);
        }
        else
        {
            pack.GetComponent<PackExplodingHelper>().SetMat(true, true);
        }

        yield return new WaitWhile(() => IsLoading);
        yield return StartCoroutine(mainShow());
    }

    void OnDrawGizmos()
    {
        Vector3 size = Vector3.one * 0.5f;
        Gizmos.color = Color.blue;
        Gizmos.DrawCube(StartPoint.transform.position, Vector3.one);
        Gizmos.color = Color.blue + new Color(0.5f, 0, 0);
        Gizmos.DrawCube(StartShowTangent1.transform.position, size);
        Gizmos.color = Color.red;
        Gizmos.DrawCube(ShowPoint.transform.position, Vector3.one);
        Gizmos.color = Color.red + new Color(0, 0, 0.5f);
        Gizmos.DrawCube(StartShowTangent2.transform.position, size);

        Gizmos.color = Color.red + new Color(0, 0.5f, 0);
        Gizmos.DrawCube(ShowOpenTangent1.transform.position, size);
        Gizmos.color = Color.yellow;
        Gizmos.DrawCube(OpenPoint.transform.position, Vector3.one);
        Gizmos.DrawCube(ShowOpenTangent2.transform.position, size);

        // Each pass draws the segment from i/GizmoPrecision to (i+1)/GizmoPrecision; with 30, the
        // segments run 0 to 1/30, up to 29/30 to 1, and shade from blue to red.
        for (float i = 0; i < GizmoPrecision; i++)
        {

            Gizmos.color = Color.Lerp(Color.blue, Color.red, i /GizmoPrecision);
            Gizmos.DrawLine(Bezier.GetPoint(StartPoint.position, StartShowTangent1.position, StartShowTangent2.position, ShowPoint.position, i / GizmoPrecision),
                            Bezier.GetPoint(StartPoint.position, StartShowTangent1.position, StartShowTangent2.position, ShowPoint.position, (i + 1) / GizmoPrecision));
        }

        for (float i = 0; i < GizmoPrecision; i++)
        {

            Gizmos.color = Color.Lerp(Color.red, Color.yellow, i / GizmoPrecision);
            Gizmos.DrawLine(Bezier.GetPoint(ShowPoint.position, ShowOpenTangent1.position, ShowOpenTangent2.position, OpenPoint.position, i / GizmoPrecision),
                            Bezier.GetPoint(ShowPoint.position, ShowOpenTangent1.position, ShowOpenTangent2.position, OpenPoint.position, (i + 1) / GizmoPrecision));
        }

    }

    /// <summary>
    /// Hides the popup canvas and moves the camera to "Loot", keeping the previous location id.
    /// Then it waits 1 s, flies the pack to ShowPoint, pauses, fires Explode, waits 0.5 s, flies it
    /// to OpenPoint, and waits while layer 0 is still in the Explode state. Only then does it
    /// reveal the caps.
    /// </summary>
    IEnumerator mainShow()
    {
        animating++;
        Debug.Log("start main animation");
        Canvas topPanelUICanvas = MainSceneUIManager.Instance.getUIPanel(BaseUIManager.UIElementPanel.Popup).GetComponent<Canvas>();
        topPanelUICanvas.enabled = false;
        string lastCameraLocation = CameraMovement.Instance.CurrentLocation.Id;
        changeCameraLocation("Loot");

        float t = 0;
        Animator packAnim = pack.GetComponentInChildren<Animator>();
        yield return new WaitForSeconds(1f);
        packAnim.SetTrigger("StartToShow");
        // Clamp01 makes t land exactly on 1 on the frame that overshoots, which is what ends this
        // loop.
        while (t != 1)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / StartToShowTime / Time.timeScale);
            pack.transform.position = startToWait(t);
            yield return null;
        }

        yield return new WaitForSeconds(ShowPause);
        packAnim.SetTrigger("Explode");
        yield return new WaitForSeconds(0.5f);
        t = 0;
        while (t != 1)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / ShowToOpenTime / Time.timeScale);
            pack.transform.position = waitToOpen(t);
            yield return null;
        }

        // wait for the animation to be over
        while (packAnim.GetCurrentAnimatorStateInfo(0).IsName("Explode")){
            yield return null;
        }
        Debug.Log("Explosion animation was finished");

        // Running showingCaps inside this routine keeps animating above zero for the whole reveal.
        yield return StartCoroutine(showingCaps());
        yield return new WaitForSeconds(AfterOpenPause);

        //Exit

        topPanelUICanvas.enabled = true;
        // Restores the location captured at the start; it must come before cleanUp, because
        // destroying the rig also stops this coroutine.
        changeCameraLocation(lastCameraLocation);
        animating--;
        cleanUp();


    }

    /// <summary>
    /// Destroying gameObject removes the rig itself, so IsShowing turns false afterwards.
    /// </summary>
    void cleanUp()
    {
        Destroy(FX);
        Destroy(pack);
        Destroy(Caps);
        Destroy(gameObject);
    }

    /// <summary>
    /// The ids are stored for showingCaps. Cap i gets the CapObjects entry at index i, so the
    /// prefab needs at least receivedCaps.Length entries.
    /// </summary>
    void LoadCaps(string[] receivedCaps)
    {
        capsIds = receivedCaps;
        Caps = (GameObject)Instantiate(UnpackingCapsRef, OpenPoint.position,Quaternion.Euler(new Vector3(0, 90,9)) );
        for(int i = 0; i < receivedCaps.Length; i++)
        {
            SetCapGraphics(receivedCaps[i], i);
        }
    }

    /// <summary>
    /// Picks the cap mesh and FX mesh pair for this slot and starts the asynchronous texture load
    /// for them.
    /// </summary>
    void SetCapGraphics(string capId,int capIndex)
    {
        UnpackingCapsData capsData = Caps.GetComponent<UnpackingCapsData>();
        UnpackingCapsData.CapObjs capObjs = capsData.CapObjects[capIndex];
        StartCoroutine(SetCapGraphics(capId, capObjs.CapObject.transform, capObjs.FXObject.transform));
    }
    
    /// <summary>
    /// Increments loading before its first yield, so ShowRoutine sees the pending load. If the
    /// callback never supplies a texture, the polling loop keeps going and loading stays above
    /// zero.
    /// </summary>
    IEnumerator SetCapGraphics(string pog, Transform pogObject, Transform fxObject)
    {
        loading++;
        //Get PogData from the lookup
        PogData pogData = PogsDatabase.Instance.PogDataLookup[pog];

        // Loading the Artwork from the bundle
        Texture artworkTexture = null;
        yield return PogsDatabase.Instance.GetPogArtworkTexturesFromBundle(pog, (texture) => artworkTexture = texture);
        while (artworkTexture == null)
        {
            yield return null;
        }
        loadedTextures.Add(artworkTexture);

        SetPogMaterial(artworkTexture, pogObject, pogData.Rarity);
        // The FX index uses the same rarity - 1 offset as RarityMats.
        SetFxMaterial(fxObject, pogData.Rarity - 1);
        loading--;
    }

    /// <summary>
    /// Builds a two-slot array. Slot 0 is a fresh copy of the rarity material with the artwork,
    /// point filtering and the rarity tint. Slot 1 reuses the renderer's current second material,
    /// so the renderer must already have at least two. The filter mode is set on the texture
    /// itself, so it applies wherever that texture is used.
    /// </summary>
    void SetPogMaterial(Texture artworkTexture,Transform pogObject,int rarity)
    {
        Color color = GetColorFromRarity(rarity);
        MeshRenderer mr = pogObject.GetComponent<MeshRenderer>();
        Material[] materials = new Material[2];
        materials[0] = new Material(RarityMats[rarity - 1]);
        materials[0].mainTexture = artworkTexture;
        materials[0].mainTexture.filterMode = FilterMode.Point;
        materials[0].color = color;
        materials[1] = mr.materials[1];
        mr.materials = materials;
    }

    /// <summary>
    /// Replaces every material on the FX renderer with a single new copy of the rarity FX material.
    /// </summary>
    void SetFxMaterial(Transform fxObject,int fxIndex)
    {
        MeshRenderer mr = fxObject.GetComponent<MeshRenderer>();
        Material[] materials = new Material[1];
        materials[0] = new Material (RarityFXMats[fxIndex]);
        mr.materials = materials;
    }

    Color GetColorFromRarity(int rarity)
    {
        return PogsDatabase.Instance.GetColorFromRarity(rarity);
    }

    /// <summary>
    /// Releases each texture through AssetBundleManager and empties the list, then asks Unity to
    /// drop unreferenced assets and forces a garbage collection.
    /// </summary>
    public void ClearTextureCache()
    {
        foreach (var t in loadedTextures)
        {
            AssetBundleManager.Instance.UnloadAsset(t);
        }
        loadedTextures.Clear();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Aims the caps, then handles slots 1 through 5: it waits for a tap or TapWaitingTime and
    /// fires that slot's flip trigger. The loop reads capsIds[0] to capsIds[4], so it needs at
    /// least five ids. It then waits 5 s, closes the caps and waits 2 s more.
    /// </summary>
    IEnumerator showingCaps()
    {

        animating++;
        Debug.Log("Start Shownig Animation");
        Caps.GetComponent<UnpackingCapsData>().SetAim();
        Animator capsAnimator = Caps.GetComponentInChildren<Animator>();
        // The trigger names are built from i; for i = 3 they are "FlipCap3" or "FlipCapNew3".
        int i = 1;
        while (i < 6)
        {
            yield return StartCoroutine(tapWaiting(TapWaitingTime));

            //Manage cap state
            string capId = capsIds[i - 1];
            // if the user is new, we have no user manager
            if (UserManager.Instance != null) {
                if (UserManager.Instance.User.CheckAndClearNewCap(capId)){
                    capsAnimator.SetTrigger("FlipCapNew" + i.ToString());
                } else {
                    capsAnimator.SetTrigger("FlipCap" + i.ToString());
                }
            }
            else if (Rnd.Range(0f, 1f) < 0.7f){
                capsAnimator.SetTrigger("FlipCap" + i.ToString());
            } else {
                capsAnimator.SetTrigger("FlipCapNew" + i.ToString());
            }
            i++;
        }
        yield return new WaitForSeconds(5);

        capsAnimator.SetTrigger("CloseCaps");
        yield return new WaitForSeconds(2); 
        Debug.Log("Shownig animation is over");
        animating--;

    }

    /// <summary>
    /// The first 0.3 s wait ignores input. After that, the loop ends on the first frame any key or
    /// mouse button goes down, or once the timer reaches t. Dividing by timeScale plus a tiny
    /// amount makes the timer track real time and keeps the division finite when timeScale is 0.
    /// </summary>
    IEnumerator tapWaiting(float t)
    {
        float timer = 0;
        yield return new WaitForSeconds(0.3f);
        while (!Input.anyKeyDown && timer < t)
        {
            timer += Time.deltaTime / (Time.timeScale + 0.00001f);
            yield return null;
        }

    }

    /// <summary>
    /// Positions are read on every call, so moving the anchor transforms changes the path while the
    /// pack is in flight.
    /// </summary>
    Vector3 startToWait(float t)
    {
        Vector3 P1 = StartPoint.position;
        Vector3 T1 = StartShowTangent1.position;
        Vector3 T2 = StartShowTangent2.position;
        Vector3 P2 = ShowPoint.position;
        return Bezier.GetPointNoClamp(P1, T1, T2, P2, StartToShowAnimCurve.Evaluate(t));
    }

    /// <summary>
    /// Same as startToWait, but for the show-to-open leg.
    /// </summary>
    Vector3 waitToOpen(float t)
    {
        Vector3 P1 = ShowPoint.position;
        Vector3 T1 = ShowOpenTangent1.position;
        Vector3 T2 = ShowOpenTangent2.position;
        Vector3 P2 = OpenPoint.position;
        return Bezier.GetPointNoClamp(P1, T1, T2, P2, ShowToOpenAnimCurve.Evaluate(t));
    }

    /// <summary>
    /// Skips ChangeLocation when the camera is already at the target or already moving toward it.
    /// </summary>
    void changeCameraLocation(string cameraId)
    {
        if (!CameraMovement.Instance.IsAlreadyAtOrMovingTo(cameraId))
        {
            CameraMovement.Instance.ChangeLocation(cameraId);
        }
    }


}
