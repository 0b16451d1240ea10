using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar that fills to progress (0 to 1), which its owner sets; the bar is the Image on this object.
/// </summary>
public class SimpleLoadingBar : MonoBehaviour
{
    public float progress;

    void Update()
    {
        GetComponent<Image>().fillAmount = Mathf.Clamp01(progress);
    }
}
