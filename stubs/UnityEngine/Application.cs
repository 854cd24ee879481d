// Stand-in for the game engine's Application, Time, Debug, Screen and settings classes.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer, WindowsEditor, LinuxPlayer, OSXPlayer }
    public enum ThreadPriority { Low, BelowNormal, Normal, High }

    public class AsyncOperation { }

    public static class Application
    {
        /// <summary>Folder for the user's files; the host sets it.</summary>
        public static string persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
        /// <summary>Folder of the game's data; the working directory unless the host sets it.</summary>
        public static string dataPath = Directory.GetCurrentDirectory();
        /// <summary>
        /// Fixed at LinuxPlayer whatever system runs it; Unity reports the platform the player
        /// really runs on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
        public static string loadedLevelName { get; internal set; }

        public static void LoadLevel(string name) { Engine.RequestScene(name); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            Engine.RequestScene(name);
            // The returned object has no isDone or progress, unlike Unity's. The scene is built at
            // the end of the frame, as with LoadLevel.
            return new AsyncOperation();
        }
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }

        /// <summary>
        /// deltaTime is not capped here; Unity clamps a frame's delta to Time.maximumDeltaTime.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        static readonly object outLock = new object();

        static void Write(string prefix, object message)
        {
            string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " | ");
            lock (outLock) { System.Console.Out.WriteLine(prefix + text); System.Console.Out.Flush(); }
        }

        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception e)
        {
            // The first frame in the game's own code says most.
            string[] frames = (e.StackTrace ?? "").Split('\n');
            string at = " " + (frames.FirstOrDefault(f => !f.Trim().StartsWith("at System.")) ?? frames[0]).Trim();
            Write("Exception: ", e.GetType().Name + ": " + e.Message + at);
        }
        /// <summary>
        /// These do nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static bool lockCursor;
    }

    public static class QualitySettings
    {
        public static int qualityLevel = 3;
        public static float shadowDistance = 150f;
        public static float lodBias = 1f;
        public static int GetQualityLevel() { return qualityLevel; }
    }

    public static class RenderSettings
    {
        public static float fogDensity;
        public static Color fogColor;
        public static Color ambientLight;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int graphicsMemorySize = 0;
        public static int graphicsPixelFillrate = 0;
        public static int graphicsShaderLevel = 0;
    }
}
