/*
 * Moves a tier logo through its Animator's MoveUp and MoveDown triggers, and shows or hides the
 * object of the logo sprite.
 */
using UnityEngine;

public class TierLogoController : MonoBehaviour
{
    public SpriteRenderer logoSprite;
    Animator animator;

    void Start()
    {
        // The Animator is fetched in Start, so Start must have run before MoveUp or MoveDown is
        // called.
        animator = GetComponent<Animator>();
    }

    public void MoveUp()
    {
        animator.SetTrigger("MoveUp");
    }

    public void MoveDown()
    {
        animator.SetTrigger("MoveDown");
    }

    public void Show()
    {
        logoSprite.gameObject.SetActive(true);
    }

    public void Hide()
    {
        logoSprite.gameObject.SetActive(false);
    }
}
