/*
 * Supplies one shared settings asset, loaded on first access from a Resources asset. Outside the
 * Windows and macOS editors, a missing asset is replaced by a fresh default instance; inside those
 * editors the getter can return null.
 */
using UnityEngine;

namespace IAPC.Metro.Core
{
    public class Settings : ScriptableObject
    {
        #region Singelton
        private static Settings instance;

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load("IAPCrossMetroSettings") as Settings;
                    if (instance == null && Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
                    {
                        instance = CreateInstance<Settings>();
                    }
                }

                return instance;
            }
            set
            {
                // The setter only fills an empty slot; once an instance exists, later assignments
                // are ignored.
                if (instance == null) instance = value;
            }
        }
        #endregion
        public bool isSimulator = false;
        public Platforms targetPlatform = Platforms.WindowsStore_8_1;
        public enum Platforms
        {
            WindowsStore_8_0, WindowsStore_8_1
        }
    }
}
