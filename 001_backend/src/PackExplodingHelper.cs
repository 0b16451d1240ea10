/*
 * Switches the pack's skinned mesh and each renderer in Pieces to a premium or ordinary look.
 * Premium uses the Premium color with _IsFoiled set to 1, ordinary uses the Ordinary color with 0,
 * and the texture is either the prize or the pack texture.
 */
using UnityEngine;

public class PackExplodingHelper : MonoBehaviour
{
    public MeshRenderer[] Pieces;
    public Texture PackTex;
    public Texture PrizeTex;
    public Color Premium;
    public Color Ordinary;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SetMat(bool IsPremium, bool isPize = false)
    {
        // Renderer.material gives each renderer its own material instance, so shared materials are
        // left unchanged.
        Material pk = GetComponentInChildren<SkinnedMeshRenderer> ().material;

        Color col = IsPremium ? Premium : Ordinary;

        int intFoiled = IsPremium ? 1 : 0;

        pk.SetColor("_Color", col);
        pk.SetInt("_IsFoiled", intFoiled);
        pk.SetTexture("_MainTex", isPize? PrizeTex: PackTex);

        foreach (var pc in Pieces)
        {
            pc.material.SetColor("_Color", col);
            pc.material.SetInt("_IsFoiled", intFoiled);
            pc.material.SetTexture("_MainTex", isPize ? PrizeTex : PackTex);
        }
    }
}
