using UnityEngine;

namespace backend
{
    /// <summary>
    /// The backend's logging, over UnityEngine.Debug. IsEnabled gates verbose logging, which only a
    /// debug build wants.
    /// </summary>
    public static class Logger
    {
        public static bool IsEnabled()
        {
            return Debug.isDebugBuild;
        }

        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Debug.LogErrorFormat(format, args);
        }
    }
}
