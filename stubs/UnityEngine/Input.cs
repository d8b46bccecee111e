// Stand-in for the Unity engine (headless): input state (mouse, one finger, keys) fed by the command reader
// through UnityEngine.Headless.InputFeed. What is fed holds from the next frame on; Down/Up and the Began/Ended
// phases last exactly one frame. A touch also drives mouse button 0 at the same place, as on a phone.
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        internal static readonly List<Touch> s_touches = new List<Touch>();
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        internal static Vector3 s_mousePosition;

        public static Vector3 mousePosition => s_mousePosition;
        public static int touchCount => s_touches.Count;
        public static bool anyKey => s_held.Count > 0;
        public static bool anyKeyDown => s_down.Count > 0;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Count) throw new System.ArgumentException("Index out of bounds.");
            return s_touches[index];
        }

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButton(int button) => s_held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => s_down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => s_up.Contains(KeyCode.Mouse0 + button);

        // Called by the player loop at the end of every frame (after Update, coroutines and Invoke timers).
        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            for (int i = s_touches.Count - 1; i >= 0; i--)
            {
                Touch t = s_touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) s_touches.RemoveAt(i);
                else if (t.phase != TouchPhase.Stationary)
                {
                    t.phase = TouchPhase.Stationary;
                    s_touches[i] = t;
                }
            }
        }

        // Called by Player.Reset.
        internal static void ResetState()
        {
            s_touches.Clear();
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_mousePosition = Vector3.zero;
        }
    }
}

namespace UnityEngine.Headless
{
    // The scripted feed: each call changes what Input reports from the next frame on.
    public static class InputFeed
    {
        // Finger 0 touches the screen point (mouse button 0 goes down there too).
        public static void TouchDown(Vector2 screenPoint) => SetTouch(TouchPhase.Began, screenPoint);

        // Finger 0, already down, moves to the screen point.
        public static void TouchMove(Vector2 screenPoint) => SetTouch(TouchPhase.Moved, screenPoint);

        // Finger 0 lifts at the screen point (mouse button 0 goes up).
        public static void TouchUp(Vector2 screenPoint) => SetTouch(TouchPhase.Ended, screenPoint);

        public static void KeyDown(KeyCode key)
        {
            if (Input.s_held.Add(key)) Input.s_down.Add(key);
        }

        public static void KeyUp(KeyCode key)
        {
            if (Input.s_held.Remove(key)) Input.s_up.Add(key);
        }

        private static void SetTouch(TouchPhase phase, Vector2 screenPoint)
        {
            Input.s_mousePosition = new Vector3(screenPoint.x, screenPoint.y, 0f);
            if (phase == TouchPhase.Began) KeyDown(KeyCode.Mouse0);
            if (phase == TouchPhase.Ended) KeyUp(KeyCode.Mouse0);
            var touch = new Touch { fingerId = 0, phase = phase, position = screenPoint };
            int i = Input.s_touches.FindIndex(t => t.fingerId == 0);
            if (i >= 0) Input.s_touches[i] = touch;
            else if (phase != TouchPhase.Ended) Input.s_touches.Add(touch);
        }
    }
}
