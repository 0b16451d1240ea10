/*
 * Gives the pog's first child two materials: its current first one and a copy of the given
 * material, textured and tinted with the rim colour.
 */
using UnityEngine;

public class PogGraphic : MonoBehaviour
{
	public void SetMaterial(Material newMaterial, Texture newTexture, Color rimColor)
	{
		MeshRenderer meshRenderer = transform.GetChild(0).GetComponent<MeshRenderer>();

		Material[] mats = new Material[2] { meshRenderer.materials[0], new Material(newMaterial) };
		// Changes the filter mode on the passed texture object itself, not on a copy.
		newTexture.filterMode = FilterMode.Point;
		mats[1].mainTexture = newTexture;
		mats[1].color = rimColor;
		meshRenderer.materials = mats;
	}
}
