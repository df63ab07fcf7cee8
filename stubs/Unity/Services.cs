// Stand-in for the Unity engine (UnityEngine): the log, the application's folders, saved
// preferences, the clipboard, the monitor and the window. Only the members that the scripts and the
// scene call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    /// <summary>
    /// Prints each message to standard output with its level and hands it to
    /// Application.logMessageReceived.
    /// </summary>
    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void LogWarning(object message) => Write(LogType.Warning, message, "");
        public static void LogError(object message) => Write(LogType.Error, message, "");

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            lock (gate)
            {
                Console.WriteLine("[" + type + "] " + message);
                Application.Received(message?.ToString(), stackTrace, type);
            }
        }
    }

    /// <summary>
    /// A built player: dataPath is the program's folder, persistentDataPath a folder of its own
    /// under the user's local data folder.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "read-aloud");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isEditor => false;

        public static bool isFocused => true;

        internal static void Received(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    /// <summary>
    /// Saved preferences, kept in a file under persistentDataPath.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static void SetString(string key, string value) => Values[key] = value;

        public static string GetString(string key) => Values.TryGetValue(key, out string value) ? value : "";

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    /// <summary>
    /// The system clipboard.
    /// </summary>
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>
    /// An editable text whose selection can be copied to the clipboard.
    /// </summary>
    public class TextEditor
    {
        private bool allSelected;

        public string text { get; set; } = "";

        public void SelectAll() => allSelected = true;

        public void Copy()
        {
            if (allSelected)
                GUIUtility.systemCopyBuffer = text;
        }
    }

    /// <summary>
    /// The monitor: one of 1920 by 1080.
    /// </summary>
    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public enum FullScreenMode
    {
        Windowed
    }

    /// <summary>
    /// The player's window; it opens at the monitor's size.
    /// </summary>
    public static class Screen
    {
        public static int width { get; private set; } = Display.main.systemWidth;
        public static int height { get; private set; } = Display.main.systemHeight;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
