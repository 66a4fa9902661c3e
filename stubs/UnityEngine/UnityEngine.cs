// Stand-in for the Unity types that the mod calls (the real ones are BONELAB's Il2Cpp assemblies).
// A key is down for the one frame in which the game stand-in presses it.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    /// <summary>
    /// Unlike Unity's KeyCode, which also defines ScrollLock, Insert and letter keys, this enum
    /// holds only these values.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Pause = 19, Escape = 27, Space = 32,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _downThisFrame = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => _downThisFrame.Contains(key);

        // Called by the game stand-in: the key is down in the next frame only.
        public static void PressForFrame(KeyCode key) => _downThisFrame.Add(key);
        public static void EndFrame() => _downThisFrame.Clear();
    }

    public static class Time
    {
        private static readonly DateTime _start = Process.GetCurrentProcess().StartTime;
        public static float realtimeSinceStartup => (float)(DateTime.Now - _start).TotalSeconds;
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }
}

namespace Il2CppSLZ.Marrow
{
    public class BaseController
    {
        // Set by the game stand-in for the one frame in which the button is pressed.
        public bool ThumbStickPressed, SecondaryPressed;

        public bool GetThumbStickDown() => ThumbStickPressed;
        public bool GetSecondaryInteractionButtonDown() => SecondaryPressed;
    }
}
