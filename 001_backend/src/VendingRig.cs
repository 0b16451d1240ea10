using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The kiosk's vending machine, made for one purchase: it vends the bought packs (Purchase), then
/// opens them one at a time, each with the caps of one pack (loadCaps, then OpenPack): the pack
/// explodes, and its caps are shown and revealed by their UnpackingCapsController. The store
/// destroys the rig after the last pack.
/// </summary>
public class VendingRig : MonoBehaviour
{
    public static VendingRig Instance;

    /// <summary>
    /// The pack, whose Animator plays "Purchase" and "Explode". The "Explode" clip's event,
    /// ExplodingPackAnimationHelper.Exploded, shows the caps and makes the explosion.
    /// </summary>
    public GameObject Pack;
    public GameObject UnpackingCapsRef;
    public GameObject ExplosionFXRef;
    public float PurchaseTime = 1f;
    public float ExplodeTime = 1f;

    /// <summary>
    /// The caps of the pack being opened, and its explosion; both are made again for each pack.
    /// </summary>
    [HideInInspector]
    public GameObject Caps, FX;

    /// <summary>
    /// How many packs were bought.
    /// </summary>
    [HideInInspector]
    public int amount;

    /// <summary>
    /// True while the packs are vended and while a pack explodes.
    /// </summary>
    [HideInInspector]
    public bool IsAnimating;

    private int loading;
    private readonly List<Texture> loadedTextures = new List<Texture>();

    void Awake()
    {
        Instance = this;
    }

    public void Purchase(bool isPremium)
    {
        IsAnimating = true;
        Pack.GetComponent<PackExplodingHelper>().SetMat(isPremium);
        Pack.GetComponent<Animator>().SetTrigger("Purchase");
        StartCoroutine(endPurchase());
    }

    private IEnumerator endPurchase()
    {
        yield return new WaitForSeconds(PurchaseTime);
        IsAnimating = false;
    }

    /// <summary>
    /// Makes the caps of the next pack, showing the artwork of these caps, in place of the last
    /// pack's. They stay active, so their controller can be found, until OpenPack hides them.
    /// </summary>
    public void loadCaps(string[] caps)
    {
        Destroy(Caps);
        Destroy(FX);
        Caps = Instantiate(UnpackingCapsRef, Pack.transform.position, Quaternion.identity);
        Caps.transform.SetParent(transform, true);
        UnpackingCapsData data = Caps.GetComponent<UnpackingCapsData>();
        for (int i = 0; i < caps.Length; i++)
        {
            StartCoroutine(setCapGraphic(caps[i], data.CapObjects[i].CapObject));
        }
    }

    /// <summary>
    /// Explodes the pack once its caps' artwork is loaded, then shows the caps; IsAnimating is true
    /// until they are shown.
    /// </summary>
    public IEnumerator OpenPack()
    {
        IsAnimating = true;
        Caps.SetActive(false);
        Pack.SetActive(true);
        while (loading > 0)
        {
            yield return null;
        }

        Pack.GetComponent<Animator>().SetTrigger("Explode");
        yield return new WaitForSeconds(ExplodeTime);
        // The clip's event has shown the caps by now; where no clip played, it is called here.
        if (!Caps.activeSelf)
        {
            Pack.GetComponent<ExplodingPackAnimationHelper>().Exploded();
        }

        Pack.SetActive(false);
        Caps.GetComponent<UnpackingCapsData>().SetAim();
        IsAnimating = false;
    }

    /// <summary>
    /// An unknown cap id throws before loading is counted, so that pack opens without it.
    /// </summary>
    private IEnumerator setCapGraphic(string capId, GameObject cap)
    {
        int rarity = PogsDatabase.Instance.PogDataLookup[capId].Rarity;
        loading++;
        Texture artwork = null;
        yield return PogsDatabase.Instance.GetPogArtworkTexturesFromBundle(capId, texture => artwork = texture);
        while (artwork == null)
        {
            yield return null;
        }

        loadedTextures.Add(artwork);
        Material material = cap.GetComponent<MeshRenderer>().material;
        material.mainTexture = artwork;
        material.color = PogsDatabase.Instance.GetColorFromRarity(rarity);
        loading--;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        Destroy(FX);
        foreach (Texture texture in loadedTextures)
        {
            AssetBundleManager.Instance.UnloadAsset(texture);
        }
    }
}
