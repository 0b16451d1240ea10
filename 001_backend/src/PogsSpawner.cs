using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The caps of the current match. Their artwork is cached by cap id in a static cache that outlives
/// the match, so the result screen can still show the caps won; every restart empties it.
/// </summary>
public class PogsSpawner : MonoBehaviour
{
    public static PogsSpawner Instance;

    /// <summary>
    /// Set by the tutorial (EnableFixedStackOffset) for the stack it lays out.
    /// </summary>
    public bool FixedStackOffset;

    /// <summary>
    /// Caps destroyed during the match stay listed and compare equal to null.
    /// </summary>
    public List<Transform> Pogs = new List<Transform>();

    // The cap's Effect picks its material by name, as in PogStack.
    [SerializeField]
    private Material[] pogMaterials;

    // One AssetBundleManager reference per cap id, given back in ClearTextureFromCache.
    private static readonly Dictionary<string, Texture> textureCache = new Dictionary<string, Texture>();

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void AddPog(Transform pog)
    {
        Pogs.Add(pog);
        StartCoroutine(applyTexture(pog));
    }

    public static bool IsFaceUp(Transform pog)
    {
        return (pog.rotation * Vector3.up).y > 0f;
    }

    /// <summary>
    /// Null when the cap's artwork has not been loaded in this session.
    /// </summary>
    public static Texture GetPogTextureFromCache(string pogId)
    {
        Texture texture;
        textureCache.TryGetValue(pogId, out texture);
        return texture;
    }

    public static void ClearTextureFromCache()
    {
        // Without the manager its counts are gone with it.
        if (AssetBundleManager.Instance != null)
        {
            foreach (Texture texture in textureCache.Values)
            {
                if (texture != null)
                    AssetBundleManager.Instance.UnloadAsset(texture);
            }
        }
        textureCache.Clear();

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    IEnumerator applyTexture(Transform pog)
    {
        string pogId = pog.GetComponent<PogBehaviour>().PogId;
        PogData pogData = PogsDatabase.Instance.PogDataLookup[pogId];

        Texture texture = GetPogTextureFromCache(pogId);
        if (texture == null)
        {
            yield return PogsDatabase.Instance.GetPogArtworkTexturesFromBundle(pogId, loaded => texture = loaded);
            if (texture == null)
                yield break;

            // Another cap with the same id may have filled the cache meanwhile: keep its texture
            // and give this reference back.
            Texture cached = GetPogTextureFromCache(pogId);
            if (cached != null)
            {
                AssetBundleManager.Instance.UnloadAsset(texture);
                texture = cached;
            }
            else
            {
                textureCache[pogId] = texture;
            }
        }

        PogGraphic graphic = pog != null ? pog.GetComponent<PogGraphic>() : null;
        if (graphic == null)
            yield break;

        foreach (Material material in pogMaterials)
        {
            if (material.name == pogData.Effect)
            {
                graphic.SetMaterial(material, texture, PogsDatabase.Instance.GetColorFromRarity(pogData.Rarity));
                break;
            }
        }
    }
}
