// Plain stand-in for the Unity engine's Input (the engine is not part of this project): the host
// sets the mouse, one touch and keys for the next frame (EngineHost.SetMouse, SetTouch, SetKey);
// the Down and Up checks are true only on the frame of the change.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, A, D, J, L }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static Vector3 nextMousePosition;
        internal static bool nextMouseHeld;
        internal static Vector2? nextTouch;
        internal static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static bool mouseHeld, mouseWasHeld;
        static Vector2? touch, lastTouch;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseHeld && !mouseWasHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseHeld && mouseWasHeld; }

        /// <summary>One finger at most; a lifted finger still counts on its Ended frame.</summary>
        public static int touchCount { get { return touch.HasValue || lastTouch.HasValue ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (!touch.HasValue)
            {
                return new Touch { position = lastTouch.Value, phase = TouchPhase.Ended };
            }
            TouchPhase phase = !lastTouch.HasValue ? TouchPhase.Began : lastTouch.Value == touch.Value ? TouchPhase.Stationary : TouchPhase.Moved;
            return new Touch { position = touch.Value, phase = phase };
        }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }

        internal static void NextFrame()
        {
            mouseWasHeld = mouseHeld;
            mouseHeld = nextMouseHeld;
            mousePosition = nextMousePosition;
            lastTouch = touch;
            touch = nextTouch;
            keys.Clear();
            keys.UnionWith(nextKeys);
        }

        internal static void ResetInput()
        {
            nextMouseHeld = mouseHeld = mouseWasHeld = false;
            nextMousePosition = mousePosition = Vector3.zero;
            nextTouch = touch = lastTouch = null;
            nextKeys.Clear();
            keys.Clear();
        }
    }
}
