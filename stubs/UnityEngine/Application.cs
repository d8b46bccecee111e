// Stand-in for the Unity engine (headless): Application (an Android phone), Debug (lines to Debug.Output and
// Debug.Lines), Gizmos (no-op), RuntimePlatform.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Headless;

namespace UnityEngine
{
    /// <summary>
    /// Fakes a headless Android player. Application returns mostly fixed values. Each Debug call
    /// adds its line to Lines and writes it to Output under one lock. Gizmos draws nothing.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => true;
        public static string version => "1.0";
        public static string identifier => "com.galaxymerge.game";
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static int targetFrameRate { get; set; } = 30;

        // GALAXYMERGE_DATA if set, else <home>/.galaxymerge; created on first use.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GALAXYMERGE_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".galaxymerge");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string LastOpenedUrl { get; internal set; }

        /// <summary>
        /// Unlike Unity, Quit does not end the process; it only logs the call and sets
        /// Player.QuitRequested.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Player.QuitRequested = true;
        }

        /// <summary>
        /// Unlike Unity, nothing is opened; the URL is only logged and kept in LastOpenedUrl.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
            LastOpenedUrl = url;
        }
    }

    public static class Debug
    {
        private static readonly object s_lock = new object();
        private static TextWriter s_output;

        public static TextWriter Output
        {
            get => s_output ?? Console.Out;
            set => s_output = value;
        }

        public static readonly List<string> Lines = new List<string>();

        public static void Log(object message) => Write(Text(message));
        public static void Log(object message, Object context) => Write(Text(message));
        public static void LogWarning(object message) => Write("WARNING: " + Text(message));
        public static void LogWarning(object message, Object context) => Write("WARNING: " + Text(message));
        public static void LogError(object message) => Write("ERROR: " + Text(message));
        public static void LogError(object message, Object context) => Write("ERROR: " + Text(message));
        public static void LogException(Exception exception) => Write("ERROR: " + exception);
        public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args));

        private static string Text(object message) => message == null ? "Null" : message.ToString();

        private static void Write(string line)
        {
            lock (s_lock)
            {
                Lines.Add(line);
                Output.WriteLine(line);
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
