// Stand-in for the game engine's Input: the keyboard and mouse device. The host sets the state before each
// frame (Set* below); the game reads it. A key or button is "down" in the frame its press is first seen;
// typed text lasts one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Comma = 44, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Less = 60, Question = 63, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        class State { public bool held; public int downFrame = -1; }

        static readonly Dictionary<string, State> states = new Dictionary<string, State>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string typed = "";

        public static string inputString { get { return typed; } }

        static State Get(string name)
        {
            State s;
            if (!states.TryGetValue(name, out s)) states[name] = s = new State();
            return s;
        }

        static void Set(string name, bool held)
        {
            State s = Get(name);
            if (s.held == held) return;
            s.held = held;
            // The change is seen by the next frame.
            if (held) s.downFrame = Time.frameCount + 1;
        }

        public static void SetKey(KeyCode key, bool held) { Set("key:" + key, held); }
        public static void SetButton(string button, bool held) { Set("button:" + button, held); }
        public static void SetMouseButton(int button, bool held) { Set("mouse:" + button, held); }
        public static void SetAxis(string axis, float value) { axes[axis] = value; }
        public static void Type(string text) { typed += text; }

        internal static void EndFrame() { typed = ""; }

        static bool Held(string name) { State s; return states.TryGetValue(name, out s) && s.held; }
        static bool Down(string name) { State s; return states.TryGetValue(name, out s) && s.downFrame == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return Held("key:" + key); }
        public static bool GetKeyDown(KeyCode key) { return Down("key:" + key); }
        public static bool GetButton(string button) { return Held("button:" + button); }
        public static bool GetButtonDown(string button) { return Down("button:" + button); }
        public static bool GetMouseButtonDown(int button) { return Down("mouse:" + button); }
        /// <summary>
        /// An axis never set reads 0 in this stub, whereas Unity throws an ArgumentException for an
        /// axis that is not set up.
        /// </summary>
        public static float GetAxis(string axis) { float v; return axes.TryGetValue(axis, out v) ? v : 0f; }
        /// <summary>
        /// This gives the same value as GetAxis here, whereas in Unity GetAxis smooths the input
        /// over time and GetAxisRaw does not.
        /// </summary>
        public static float GetAxisRaw(string axis) { return GetAxis(axis); }
    }
}
