using backend;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Summary:
/// Handles the scene and activates them during match
/// </summary>

public class MultiplayerScene : MonoBehaviour
{
    /// <summary>
    /// The newest instance destroys any earlier kept one, so at most one scene object survives
    /// scene loads.
    /// </summary>
    private static GameObject currentSceneObject;

    private void Start()
    {
        if (currentSceneObject != null)
        {
            Destroy(currentSceneObject);
        }

        currentSceneObject = gameObject;
        DontDestroyOnLoad(gameObject);
    }
}
