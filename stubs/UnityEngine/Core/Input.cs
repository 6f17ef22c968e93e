// Stand-in for UnityEngine.Input, fed by the host: SetKey, SetMouseButton, SetMousePosition, SetButton and
// SetMouseScroll (the wheel's turn, for one frame). A press reads as Down during the next frame's Update (or this
// frame's, when set before it), stays held until released, and reads as Up in the frame after the release.
// Named buttons and axes also answer to the keys bound to them in InputManager.json in the output folder:
// { "Cancel": ["Escape"], "RotateRight": ["E"], "Horizontal": ["D", "-A"] } maps a button or axis name to KeyCode
// names (case and spaces ignored; "1" means Alpha1); a leading '-' makes the key push an axis negative.
// A missing file means no key bindings.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's key codes is declared here, and Mouse3 to Mouse6 are among those
    /// missing.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPlus = 270, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        private struct Press
        {
            public bool held;
            public int down;
            public int up;
        }

        private const int KeyCount = 512;
        private static readonly Press[] s_Keys = NewPresses(KeyCount);
        private static readonly Press[] s_Mouse = NewPresses(3);
        private static readonly Dictionary<string, Press> s_Buttons = new Dictionary<string, Press>();
        private static Dictionary<string, List<KeyValuePair<KeyCode, bool>>> s_Bindings;
        private static Vector3 s_MousePosition;
        private static Vector3 s_PreviousMousePosition;
        private static int s_MouseMoveFrame = -1;
        private static float s_Scroll;
        private static int s_ScrollFrame = -1;

        // The frame in which a change made now is first seen.
        private static int TargetFrame => EngineLoop.s_UpdateDone ? Time.s_Frame + 1 : Time.s_Frame;

        private static Press[] NewPresses(int n)
        {
            var presses = new Press[n];
            for (int i = 0; i < n; i++) presses[i] = new Press { down = -1, up = -1 };
            return presses;
        }

        private static void Set(ref Press p, bool down)
        {
            if (p.held == down) return;
            p.held = down;
            if (down) p.down = TargetFrame;
            else p.up = TargetFrame;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2) SetMouseButton(key - KeyCode.Mouse0, down);
            else Set(ref s_Keys[(int)key], down);
        }

        public static void SetMouseButton(int button, bool down) => Set(ref s_Mouse[button], down);

        public static void SetButton(string buttonName, bool down)
        {
            s_Buttons.TryGetValue(buttonName, out Press p);
            if (!s_Buttons.ContainsKey(buttonName)) p = new Press { down = -1, up = -1 };
            Set(ref p, down);
            s_Buttons[buttonName] = p;
        }

        public static void SetMousePosition(Vector3 position)
        {
            if (s_MouseMoveFrame != TargetFrame)
            {
                s_PreviousMousePosition = s_MousePosition;
                s_MouseMoveFrame = TargetFrame;
            }
            s_MousePosition = position;
        }

        public static void SetMouseScroll(float delta)
        {
            s_Scroll = delta;
            s_ScrollFrame = TargetFrame;
        }

        internal static void ResetState()
        {
            for (int i = 0; i < s_Keys.Length; i++) s_Keys[i] = new Press { down = -1, up = -1 };
            for (int i = 0; i < s_Mouse.Length; i++) s_Mouse[i] = new Press { down = -1, up = -1 };
            s_Buttons.Clear();
            s_Bindings = null;
            s_MousePosition = s_PreviousMousePosition = Vector3.zero;
            s_MouseMoveFrame = -1;
            s_ScrollFrame = -1;
        }

        public static Vector3 mousePosition => s_MousePosition;

        public static bool GetKey(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? GetMouseButton(key - KeyCode.Mouse0) : s_Keys[(int)key].held;

        public static bool GetKeyDown(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? GetMouseButtonDown(key - KeyCode.Mouse0) : s_Keys[(int)key].down == Time.s_Frame;

        public static bool GetKeyUp(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? GetMouseButtonUp(key - KeyCode.Mouse0) : s_Keys[(int)key].up == Time.s_Frame;

        public static bool GetMouseButton(int button) => s_Mouse[button].held;

        public static bool GetMouseButtonDown(int button) => s_Mouse[button].down == Time.s_Frame;

        public static bool GetMouseButtonUp(int button) => s_Mouse[button].up == Time.s_Frame;

        /// <summary>
        /// A name that was never set and has no bound keys reads false here, while Unity throws an
        /// ArgumentException for a button that is not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName)
        {
            if (s_Buttons.TryGetValue(buttonName, out Press p) && p.held) return true;
            foreach (KeyValuePair<KeyCode, bool> binding in BindingsOf(buttonName))
                if (GetKey(binding.Key)) return true;
            return false;
        }

        public static bool GetButtonDown(string buttonName)
        {
            if (s_Buttons.TryGetValue(buttonName, out Press p) && p.down == Time.s_Frame) return true;
            foreach (KeyValuePair<KeyCode, bool> binding in BindingsOf(buttonName))
                if (GetKeyDown(binding.Key)) return true;
            return false;
        }

        public static bool GetButtonUp(string buttonName)
        {
            if (s_Buttons.TryGetValue(buttonName, out Press p) && p.up == Time.s_Frame) return true;
            foreach (KeyValuePair<KeyCode, bool> binding in BindingsOf(buttonName))
                if (GetKeyUp(binding.Key)) return true;
            return false;
        }

        // The bound keys (+1 or -1), else the mouse's move for "Mouse X" and "Mouse Y", and the wheel's turn for
        // "Mouse ScrollWheel" in the frame that it was fed for.
        public static float GetAxis(string axisName)
        {
            float value = 0f;
            foreach (KeyValuePair<KeyCode, bool> binding in BindingsOf(axisName))
                if (GetKey(binding.Key)) value += binding.Value ? -1f : 1f;
            if (value != 0f) return Mathf.Clamp(value, -1f, 1f);
            bool moved = s_MouseMoveFrame == Time.s_Frame;
            switch (axisName)
            {
                case "Mouse X": return moved ? (s_MousePosition.x - s_PreviousMousePosition.x) * 0.1f : 0f;
                case "Mouse Y": return moved ? (s_MousePosition.y - s_PreviousMousePosition.y) * 0.1f : 0f;
                case "Mouse ScrollWheel": return s_ScrollFrame == Time.s_Frame ? s_Scroll : 0f;
                default: return 0f;
            }
        }

        public static bool anyKeyDown
        {
            get
            {
                int frame = Time.s_Frame;
                foreach (Press p in s_Keys) if (p.down == frame) return true;
                foreach (Press p in s_Mouse) if (p.down == frame) return true;
                foreach (Press p in s_Buttons.Values) if (p.down == frame) return true;
                return false;
            }
        }

        private static readonly List<KeyValuePair<KeyCode, bool>> s_NoBindings = new List<KeyValuePair<KeyCode, bool>>();

        private static List<KeyValuePair<KeyCode, bool>> BindingsOf(string name)
        {
            if (s_Bindings == null) s_Bindings = LoadBindings();
            return s_Bindings.TryGetValue(name, out var list) ? list : s_NoBindings;
        }

        private static Dictionary<string, List<KeyValuePair<KeyCode, bool>>> LoadBindings()
        {
            var bindings = new Dictionary<string, List<KeyValuePair<KeyCode, bool>>>();
            string path = Path.Combine(AppContext.BaseDirectory, "InputManager.json");
            if (!File.Exists(path)) return bindings;
            foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(path)))
            {
                var list = new List<KeyValuePair<KeyCode, bool>>();
                foreach (JToken token in entry.Value)
                {
                    string keyName = (string)token;
                    bool negative = keyName.StartsWith("-") && keyName.Length > 1;
                    KeyCode key = ParseKey(negative ? keyName.Substring(1) : keyName);
                    if (key == KeyCode.None) Debug.LogWarning($"InputManager.json: unknown key '{keyName}' for '{entry.Key}'");
                    else list.Add(new KeyValuePair<KeyCode, bool>(key, negative));
                }
                bindings[entry.Key] = list;
            }
            return bindings;
        }

        private static KeyCode ParseKey(string name)
        {
            string n = name.Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            return Enum.TryParse(n, true, out KeyCode key) ? key : KeyCode.None;
        }
    }
}
