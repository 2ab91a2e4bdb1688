// Plain stand-in for Unity's Time, Input, KeyCode, Debug, Application, Screen and QualitySettings,
// written from what the game's scripts call. The host sets Input and the quality level.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble, unscaledTimeAsDouble;
        public static float timeScale = 1;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return (float)timeAsDouble; } }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // Every frame here advances time by a fixed 0.02 seconds, scaled by timeScale for
            // deltaTime and time, whereas Unity measures deltaTime from the real time between
            // frames.
            unscaledDeltaTime = 0.02f;
            deltaTime = 0.02f * timeScale;
            unscaledTimeAsDouble += 0.02;
            timeAsDouble += 0.02 * timeScale;
        }

        internal static void Reset()
        {
            timeAsDouble = unscaledTimeAsDouble = 0;
            timeScale = 1;
            deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

        /// <summary>The host presses or releases a key.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed == held.Contains(key)) return;
            if (pressed) { held.Add(key); down.Add(key); }
            else { held.Remove(key); up.Add(key); }
        }

        /// <summary>The host presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            held.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
        /// <summary>
        /// The body is empty, so nothing is drawn; Unity draws the ray as a line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        /// <summary>
        /// Nothing here reads targetFrameRate, so setting it changes nothing; Unity uses it to cap
        /// the frame rate.
        /// </summary>
        public static int targetFrameRate = -1;
        public static bool isPlaying { get { return true; } }
        // Unity writes PlayerPrefs to disk when the application quits.
        public static void Quit() { PlayerPrefs.Save(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1920 by 1080, whereas Unity reports the size of the actual
        /// window or screen.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class QualitySettings
    {
        static int level = 2;
        public static int GetQualityLevel() { return level; }
        /// <summary>The host picks the quality level.</summary>
        public static void SetQualityLevel(int index) { level = index; }
    }
}
