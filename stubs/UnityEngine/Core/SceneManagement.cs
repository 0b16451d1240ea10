// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are opened by the builders the start registers.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>
    /// Holds only a name, unlike Unity's Scene, which wraps a handle and also offers buildIndex,
    /// path and isLoaded.
    /// </summary>
    public struct Scene
    {
        internal string sceneName;

        public string name { get { return sceneName; } }
    }

    public class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName, false);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Engine.RequestScene(sceneName, mode == LoadSceneMode.Additive);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Engine.RequestScene(sceneName, false);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { sceneName = Engine.ActiveScene };
        }
    }
}
