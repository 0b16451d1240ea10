/*
 * Reskins a slammer: it copies the material of the first direct child with a MeshRenderer, then
 * applies the artwork as main and emission texture along with the normal map.
 */
using UnityEngine;

public class SlammerGraphic : MonoBehaviour {

	public void SetMaterial(Texture artwork, Texture2D normalMap)
	{
		MeshRenderer mRenderer = null;
		foreach(Transform child in transform)
		{
			mRenderer = child.GetComponent<MeshRenderer>();
			if(mRenderer != null)
				break;
		}
		
		Material m = new Material(mRenderer.material);
		m.mainTexture = artwork;
		m.SetTexture("_BumpMap", normalMap);
		m.SetTexture("_EmissionMap", artwork);

		mRenderer.material = m;
	}

	public void SetTransparancy(float value)
	{
	}
}
