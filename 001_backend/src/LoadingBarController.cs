using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading bar shown while the game starts: a status line, hidden once loading is done.
/// </summary>
public class LoadingBarController : MonoBehaviour
{
    public static LoadingBarController Instance;

    public Text statusText;

    void Awake()
    {
        Instance = this;
    }

    public void SetStatus(string status)
    {
        statusText.text = status;
    }

    /// <summary>
    /// The bar has no hide animation here, so animate hides it at once as well.
    /// </summary>
    public void HideLoadingBar(bool animate)
    {
        gameObject.SetActive(false);
    }
}
