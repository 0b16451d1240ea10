/*
 * Loads a PNG and its companion _FX.png mask from a path, then puts them on the renderer's second
 * shared material as the main texture and a point-filtered _FXMask.
 */
using System.Collections;
using UnityEngine;

public class StreamingAssetsTextureLoader : MonoBehaviour
{

    public string TexName;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	public void TexLoad(string path)
    {
        StartCoroutine(TexLoadRoutine(path));
    }

    private IEnumerator TexLoadRoutine(string path)
    {
        WWW mainTextureRequest = new WWW(path);
        // Both requests start before either is awaited, so the two downloads overlap.
        WWW fxMaskRequest = new WWW(path.Replace(".png", "_FX.png"));
        yield return mainTextureRequest;
        yield return fxMaskRequest;
        Renderer targetRenderer = base.GetComponent<Renderer>();
        targetRenderer.sharedMaterials[1].mainTexture = mainTextureRequest.texture;
        Texture2D fxMask = fxMaskRequest.texture;
        fxMask.filterMode = FilterMode.Point;
        targetRenderer.sharedMaterials[1].SetTexture("_FXMask", fxMask);
    }
}
