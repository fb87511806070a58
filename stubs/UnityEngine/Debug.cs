// Stands in for UnityEngine.Debug: log lines on the console with their level, from any thread; drawing does nothing.
using System;

namespace UnityEngine
{
    public class Debug
    {
        static readonly object gate = new object();

        static void Write(string level, object message) { lock (gate) Console.Out.WriteLine("[" + level + "] " + message); }

        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// The context argument is ignored here; Unity uses it to point at that object from the
        /// console entry.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogException(Exception exception) { Write("Exception", exception); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
