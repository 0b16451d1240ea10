/*
 * Spawns explosion effects and reveals caps on whichever rig singletons exist (VendingRig, LootRig
 * or both), placing the effect at this object's position and storing it in that rig's FX field.
 */
using UnityEngine;

public class ExplodingPackAnimationHelper : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	public void Exploded()
	{
		if (VendingRig.Instance != null)
		{
			VendingRig.Instance.Caps.SetActive (true);
			VendingRig.Instance.FX = (GameObject)Instantiate (VendingRig.Instance.ExplosionFXRef, transform.position, Quaternion.identity);
		}
		if(LootRig.Instance != null)
		{
			LootRig.Instance.FX = (GameObject)Instantiate (LootRig.Instance.ExplosionFXRef, transform.position, Quaternion.identity);
			LootRig.Instance.Caps.SetActive (true);
		}


	}
}
