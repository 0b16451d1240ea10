using System.Collections;
using UnityEngine;

public class StreamingAssetsTextureLoader : MonoBehaviour
{

    public string TexName;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	/// <summary>
	/// Uses material slot 1. The path's texture becomes the main texture, and its _FX.png sibling
	/// becomes a point-filtered _FXMask.
	/// </summary>
	public void TexLoad(string path)
    {
        StartCoroutine(TexLoadRoutine(path));
    }

    private IEnumerator TexLoadRoutine(string path)
    {
        WWW wWw = new WWW(path);
        WWW wWw2 = new WWW(path.Replace(".png", "_FX.png"));
        yield return wWw;
        yield return wWw2;
        Renderer component = base.GetComponent<Renderer>();
        component.sharedMaterials[1].mainTexture = wWw.texture;
        Texture2D texture2D = wWw2.texture;
        texture2D.filterMode = FilterMode.Point;
        component.sharedMaterials[1].SetTexture("_FXMask", texture2D);
    }
}
