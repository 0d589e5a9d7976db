// Stand-in for UnityEngine.Debug (the engine is not available here): the log is kept for the host to
// read (EngineStandIn) and nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>The log entries since the last read by the host.</summary>
        public static readonly List<(LogType type, string message)> entries = new List<(LogType, string)>();

        static void Add(LogType type, object message) => entries.Add((type, message?.ToString() ?? "Null"));

        public static void Log(object message) => Add(LogType.Log, message);

        public static void Log(object message, Object context) => Add(LogType.Log, message);

        public static void LogWarning(object message) => Add(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Add(LogType.Warning, message);

        public static void LogError(object message) => Add(LogType.Error, message);

        public static void LogError(object message, Object context) => Add(LogType.Error, message);

        public static void LogException(Exception exception) => Add(LogType.Exception, exception);

        public static void LogException(Exception exception, Object context) => Add(LogType.Exception, exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }

        public static void Break() => Add(LogType.Log, "Debug.Break");
    }
}
