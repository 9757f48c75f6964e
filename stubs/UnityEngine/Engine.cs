// Stand-in for the Unity engine (not Unity): input set by the host a frame at a time, time,
// screen, application, log and resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode { None, KeypadEnter }

    public static class Input
    {
        static readonly HashSet<string> KeysDown = new HashSet<string>();
        static readonly HashSet<string> ButtonsDown = new HashSet<string>();
        static readonly HashSet<string> ButtonsHeld = new HashSet<string>();
        static readonly HashSet<string> ButtonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;

        public static bool GetKeyDown(string Name) { return KeysDown.Contains(Name); }
        public static bool GetKeyDown(KeyCode Key) { return Key == KeyCode.KeypadEnter && KeysDown.Contains("[enter]"); }
        public static bool GetButtonDown(string Name) { return ButtonsDown.Contains(Name); }
        public static bool GetButtonUp(string Name) { return ButtonsUp.Contains(Name); }
        public static bool GetButton(string Name) { return ButtonsHeld.Contains(Name); }
        public static float GetAxis(string Name) { return Axes.TryGetValue(Name, out var Value) ? Value : 0; }

        // Set by the host for the next frame.
        public static void PressKey(string Name) { KeysDown.Add(Name); }
        public static void SetAxis(string Name, float Value) { Axes[Name] = Value; }

        /// <summary>Button "Fire1".."Fire3" goes down (held from then on) or up.</summary>
        public static void SetButton(string Name, bool Down)
        {
            if (Down) { ButtonsDown.Add(Name); ButtonsHeld.Add(Name); }
            else { ButtonsUp.Add(Name); ButtonsHeld.Remove(Name); }
        }

        internal static void EndFrame()
        {
            KeysDown.Clear();
            ButtonsDown.Clear();
            ButtonsUp.Clear();
            Axes.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime = 1 / 60f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes here, unlike Unity, which reports the current window's size.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        public static string dataPath;
        /// <summary>
        /// Only logs the address, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string Url) { Debug.Log("OpenURL: " + Url); }
        /// <summary>
        /// Only sets a flag for the host, unlike Unity, which ends the player.
        /// </summary>
        public static void Quit() { PlayerLoop.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object Message) { Console.WriteLine(Message); }
        public static void LogException(Exception Error) { Console.WriteLine("Exception: " + Error); }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
    }

    public static class Resources
    {
        /// <summary>Reads dataPath/Resources/Name.bytes; null when it is missing.</summary>
        public static Object Load(string Name, Type AssetType)
        {
            var Path = System.IO.Path.Combine(Application.dataPath, "Resources", Name + ".bytes");
            if (AssetType != typeof(TextAsset) || !File.Exists(Path)) return null;
            return new TextAsset { name = Name, bytes = File.ReadAllBytes(Path) };
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string Header) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
