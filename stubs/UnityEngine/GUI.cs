// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI that draws nothing and is never clicked; the
// clipboard (GUIUtility.systemCopyBuffer) is kept in this process.
using System;

namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class GUIStyle
    {
        private int fontSizeValue;

        public int fontSize
        {
            get { return fontSizeValue; }
            set { fontSizeValue = value; }
        }
    }

    public class GUISkin : ScriptableObject
    {
        private GUIStyle labelValue = new GUIStyle();
        private GUIStyle buttonValue = new GUIStyle();
        private GUIStyle toggleValue = new GUIStyle();

        public GUIStyle label
        {
            get { return labelValue; }
            set { labelValue = value; }
        }

        public GUIStyle button
        {
            get { return buttonValue; }
            set { buttonValue = value; }
        }

        public GUIStyle toggle
        {
            get { return toggleValue; }
            set { toggleValue = value; }
        }
    }

    public class GUIContent
    {
        /// <summary>
        /// Discards text and tooltip, while Unity's GUIContent keeps them in its text and tooltip
        /// properties.
        /// </summary>
        public GUIContent(string text, string tooltip)
        {
        }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin skinValue;
        private static Color contentColorValue = Color.white;

        public static GUISkin skin
        {
            get
            {
                if (skinValue == null)
                {
                    skinValue = new GUISkin();
                }
                return skinValue;
            }
            set { skinValue = value; }
        }

        public static Color contentColor
        {
            get { return contentColorValue; }
            set { contentColorValue = value; }
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static void DragWindow(Rect position)
        {
        }
    }

    public class GUILayout
    {
        /// <summary>
        /// Never calls func, so the window's contents never run, while Unity's GUILayout.Window
        /// calls it to lay out the window and returns a rect sized to that content.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            return screenRect;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Button(GUIContent content, params GUILayoutOption[] options)
        {
            return false;
        }

        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options)
        {
            return value;
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }
    }
}
