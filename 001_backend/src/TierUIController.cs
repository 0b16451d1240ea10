/*
 * Holds the tier logo sprites, and SetTierLogo puts the sprite at the zero-based tierIndex onto
 * the given renderer.
 */
using UnityEngine;

public class TierUIController : MonoBehaviour
{
	static TierUIController instance;
	public static TierUIController Instance
	{
		get { return instance; }
	}

	public Sprite[] TierLogoImages;

	void Awake()
	{
		instance = this;
	}

	public void SetTierLogo(SpriteRenderer logoSprite, int tierIndex)
	{
        // An index outside TierLogoImages throws IndexOutOfRangeException.
        logoSprite.sprite = TierLogoImages[tierIndex];
	}
}
