/*
 * Animates a pack opening from public controller floats: the pack follows a Bezier spline while
 * its rotation blends between two Euler angles, and each cap first fans from Init to Aim and then
 * flies and shrinks or grows toward a UI target. Cap artwork loads through coroutines that raise a
 * loading counter, and each loaded texture is kept so that FinishedAnimation can unload it before
 * raising OnAnimationComplete and destroying the pack.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class PackController : MonoBehaviour
{

    [System.Serializable]
    public struct UICap
    {
        public GameObject CapGO;
        public GameObject FXGO;
        public GameObject Init;
        public GameObject Aim;
        public int order;
    }

    public float RandomRotationsFrequency;
    public float PackRandomRotationsPower;
    public float CapRandomRotationsPower;

    public UICap[] UICaps;

    public float FanController;
    public float FanDuration;
    public AnimationCurve FanAnimationCurve;

    public float RotateController;
    public float RotateDuration;
    public AnimationCurve RotateAnimationCurve;

    public AnimationCurve FXApearingAnimationCurve;

    public GameObject UIAim;
    public Camera cam;
    public float DistaceToCam;

    public float FlyToUIController;
    public float FlyToUIDuration;
    public AnimationCurve FlyToUIAnimationCurve;
    public AnimationCurve FlyToUIScaleAnimationCurve;

    [Header("Rarity FX Materials")]
    public Material[] RarityFXMats;

    private Quaternion initRot;
    /// <summary>
    /// Counts artwork coroutines still in flight; IsLoading reads it.
    /// </summary>
    int loading = 0;

    public bool IsLoading
    {
        get { return loading > 0; }
    }

    public UnityEvent OnAnimationComplete;
    //Rotating Between Points
    public float SplineAnimationController;
    public BezierSpline spline;
    public Vector3 BeginingRotation;
    public Vector3 EndingRotation;

    void Start()
    {
        initRot = transform.rotation;
    }

    int frameCounter;
    void Update ()
    {
        frameCounter++;

		float time = Time.time * RandomRotationsFrequency;

		transform.rotation = initRot * Quaternion.Euler(Rnd.PerlinNoiseRange(time, 0f, PackRandomRotationsPower),
			Rnd.PerlinNoiseRange(time, 0.3f, PackRandomRotationsPower),
			Rnd.PerlinNoiseRange(time, 0.6f, PackRandomRotationsPower));

        // SplineAnimationController is both the spline parameter and the blend factor between the
        // start and end rotations.
        transform.position = spline.GetPoint(SplineAnimationController);
        transform.rotation = Quaternion.Lerp(EtoQ(BeginingRotation), EtoQ(EndingRotation), SplineAnimationController);

		Animator uiAimAnimator = UIAim.GetComponent<Animator>();
		foreach (var uiCap in UICaps)
		{
			var fanT = Anim.PlayWithIntervals(FanController, FanDuration, uiCap.order, FanAnimationCurve, UICaps.Length);
			// The fan position is computed first and the fly lerp starts from it, so caps leave
			// from wherever the fan has placed them.
			var prePos = Vector3.Lerp(uiCap.Init.transform.position, uiCap.Aim.transform.position, fanT);

			var scaleT = Anim.PlayWithIntervals(FlyToUIController, FlyToUIDuration, uiCap.order, FlyToUIScaleAnimationCurve, UICaps.Length);
			// The scale comes straight from the scale curve, so a curve value of 0 makes the cap
			// invisible.
			uiCap.CapGO.transform.localScale = new Vector3(scaleT, scaleT, scaleT);

			var flyToUIT = Anim.PlayWithIntervals(FlyToUIController, FlyToUIDuration, uiCap.order, FlyToUIAnimationCurve, UICaps.Length);
			// UIAim's position is used as a screen point, with DistaceToCam added as depth before
			// it is converted to world space.
			var postPos = Vector3.Lerp(prePos, cam.ScreenToWorldPoint(UIAim.transform.position + new Vector3(0, 0, DistaceToCam)), flyToUIT);
			uiCap.CapGO.transform.position = postPos;

			// Because frameCounter resets on a bounce and must exceed 5 again, the UI target
			// bounces at most once every six frames, and once per frame at most across all caps.
			if (flyToUIT > 0.9 && frameCounter > 5)
			{
				uiAimAnimator.SetTrigger("Bounce");
				frameCounter = 0;
			}
		}
	}

    public void SetCapGraphic(string capId, int capIndex)
    {
        UICap cap = UICaps[capIndex];
        // The public overload picks the cap and FX transforms by index and starts the loading
        // coroutine on them.
        StartCoroutine(SetCapGraphic(capId, cap.CapGO.transform, cap.FXGO.transform));
    }

    IEnumerator SetCapGraphic(string pog, Transform pogObject, Transform fxObject)
    {
        loading++;
        // A dictionary lookup, so the id must already be a key in PogDataLookup.
        PogData pogData = PogsDatabase.Instance.PogDataLookup[pog];

        // Download artwork texture
        Texture artworkTexture = null;
        yield return PogsDatabase.Instance.GetPogArtworkTexturesFromBundle(pog, (texture) => { artworkTexture = texture; });

        // The coroutine keeps yielding each frame until the callback has delivered a non-null
        // texture, and IsLoading stays true until then.
        while (artworkTexture == null)
        {
            yield return null;
        }

        // Each texture is recorded so that ClearTextureCache can unload it when the animation
        // finishes.
        loadedTextures.Add(artworkTexture);

        SetPogMaterial(artworkTexture, pogObject, GetColorFromRarity(pogData.Rarity));
        // Rarity counts from 1, so rarity 1 uses RarityFXMats[0].
        SetFxMaterial(fxObject, pogData.Rarity - 1);
        loading--;
    }

    void SetPogMaterial(Texture artworkTexture, Transform pogObject, Color rimColor)
    {
        MeshRenderer mr = pogObject.GetComponent<MeshRenderer>();
        Material[] materials = new Material[2];
        // The first material is reused as it is, and only the second slot receives the artwork and
        // the rarity rim colour.
        materials[0] = mr.materials[0];
        // Create a material copy to prevent submitting the texture to the loaded material, causing a memory leak
        materials[1] = new Material(mr.materials[1]);
        materials[1].mainTexture = artworkTexture;
        materials[1].color = rimColor;
        mr.materials = materials;
    }

    void SetFxMaterial(Transform fxObject, int fxIndex)
    {
        MeshRenderer mr = fxObject.GetComponent<MeshRenderer>();
        Material[] materials = new Material[1];
        // Each cap gets its own copy of the rarity material, so the shared asset stays unchanged.
        materials[0] = new Material(RarityFXMats[fxIndex]);
        mr.materials = materials;
    }

    Color GetColorFromRarity(int rarity)
    {
        return PogsDatabase.Instance.GetColorFromRarity(rarity);
    }

    private readonly List<Texture> loadedTextures = new List<Texture>();
    private void ClearTextureCache()
	{
		// Every tracked texture goes back through AssetBundleManager, and then Unity's
		// unused-asset sweep and a forced garbage collection run.
		foreach (Texture tex in loadedTextures)
			AssetBundleManager.Instance.UnloadAsset(tex);
		loadedTextures.Clear();

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	public void FinishedAnimation()
    {
        // Textures are freed before listeners run, and the pack object is destroyed last.
        ClearTextureCache();
        OnAnimationComplete.Invoke();
        Destroy(gameObject);
    }

    private static Quaternion EtoQ(Vector3 v)
    {
        return Quaternion.Euler(v.x, v.y, v.z);
    }
}
