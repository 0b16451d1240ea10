/*
 * Writes messages to the Unity log tagged as native, only while the debug flag is on.
 */
using UnityEngine;

namespace IAPC.WP
{
    static class Logger
    {
        internal static bool isDebug = false;
        internal static void Log(string message)
        {
            if (Logger.isDebug) Debug.Log(message + " (Native)");
        }
    }
}
