/*
 * Restarts play by tearing down networking and reloading the active scene.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class GameRestart : MonoBehaviour {
    public static GameRestart Instance;

    void Awake()
    {
        Instance = this;
    }

    public void RestartLevel()
    {
        // Networking is torn down before the reload so the new scene starts without a live host,
        // client or matchmaker.
        ResetNetwork();
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    public void ResetNetwork()
    {
        if (NetworkPogPlayer.LocalPlayer != null)
        {
            if ((NetworkPogPlayer.LocalPlayer as NetworkPogPlayer).isServer)
            {
                MatchFinder.Instance.DestroyCreatedMatch();
                NetworkManager.singleton.StopHost();
            }
        }
        // The client and matchmaker stop whether or not this peer hosted.
        NetworkManager.singleton.StopClient();
        NetworkManager.singleton.StopMatchMaker();
    }
}
