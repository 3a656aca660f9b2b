// Stand-in for Unity: Debug (log to the console and Application.logMessageReceived; drawing does nothing).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, "");

        /// <summary>
        /// The context object is ignored in this stub, whereas Unity keeps it with the log entry so
        /// the console can select that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message, "");

        public static void LogWarning(object message) => Write(LogType.Warning, message, "");

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, "");

        public static void LogError(object message) => Write(LogType.Error, message, "");

        public static void LogError(object message, Object context) => Write(LogType.Error, message, "");

        /// Script exceptions inside engine calls are logged and the frame goes on, as in Unity.
        internal static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
