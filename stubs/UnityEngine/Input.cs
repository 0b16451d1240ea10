// Stand-in for the Unity engine (UnityEngine): no keyboard; a gyroscope at rest; one pointer, as a finger on a phone, that the start
// presses, moves and lifts at screen points; a fixed 1080x1920 screen.
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Alpha1 = 49,
        Alpha2 = 50
    }

    public static class Input
    {
        // As in Unity, a mouse button, which a finger's touch is, counts as a key.
        public static bool anyKeyDown { get { return pressed; } }

        public static Gyroscope gyro { get; } = new Gyroscope();

        private static Vector3 pointer;
        private static bool held;
        private static bool pressed;
        private static bool lifted;

        public static Vector3 mousePosition { get { return pointer; } }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && held;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && pressed;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && lifted;
        }

        // The start's finger: a press or a lift is seen for one frame, a move at once.
        public static void Press(Vector3 position)
        {
            pointer = position;
            held = pressed = true;
        }

        public static void Move(Vector3 position)
        {
            pointer = position;
        }

        public static void Lift()
        {
            held = false;
            lifted = true;
        }

        internal static void EndFrame()
        {
            pressed = lifted = false;
        }

        internal static void Reset()
        {
            pointer = Vector3.zero;
            held = pressed = lifted = false;
        }
    }

    // No device turns: the rate stays zero, enabled or not.
    public class Gyroscope
    {
        public bool enabled { get; set; }

        public Vector3 rotationRate { get { return Vector3.zero; } }
    }

    public static class Screen
    {
        public static int width { get { return 1080; } }

        public static int height { get { return 1920; } }
    }
}
