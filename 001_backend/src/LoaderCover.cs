using UnityEngine;
using UnityEngine.UI;
using ArabicSupport;

/// <summary>
/// Adds nothing to BasePopup; all behaviour is inherited.
/// </summary>
public class LoaderCover : BasePopup
{
}
