// Stand-in for UnityEngine.Input: the host sets the pointer and keys; "down" lasts the one frame it happened.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        static bool held, heldLastFrame, down;
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        /// <summary>Host: where the pointer is and whether it is pressed, from the next frame on.</summary>
        public static void SetPointer(Vector3 screenPosition, bool pressed)
        {
            mousePosition = screenPosition;
            held = pressed;
        }

        /// <summary>Host: a key pressed for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        internal static void BeginFrame()
        {
            down = held && !heldLastFrame;
            heldLastFrame = held;
            keysThisFrame.Clear();
            keysThisFrame.UnionWith(pendingKeys);
            pendingKeys.Clear();
        }

        internal static void Reset()
        {
            held = heldLastFrame = down = false;
            pendingKeys.Clear();
            keysThisFrame.Clear();
        }

        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetKeyDown(KeyCode key) { return keysThisFrame.Contains(key); }
    }
}
