// Stand-in for Unity's engine (UnityEngine): Debug (logs to stdout and UnityHost.Logs; draws nothing) and Application.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => UnityHost.Write(Text(message));
        public static void LogWarning(object message) => UnityHost.Write("Warning: " + Text(message));
        public static void LogError(object message) => UnityHost.Write("Error: " + Text(message));
        public static void LogException(Exception exception) => UnityHost.Write("Exception: " + exception);
        /// <summary>
        /// This does nothing, while Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void Break() { }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
    }
}
