// Stand-in of the Unity engine: UnityEngine.Debug, logging to the console and to Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Debug
    {
        /// <summary>
        /// Always false in this stub, unlike Unity, where it is true in the editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, ToText(message), Caller());

        public static void LogWarning(object message) => Write(LogType.Warning, ToText(message), Caller());

        public static void LogError(object message) => Write(LogType.Error, ToText(message), Caller());

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        /// <summary>The stack from the code that called Debug.</summary>
        static string Caller() => new StackTrace(2, false).ToString();

        static string ToText(object message) => message == null ? "Null" : message.ToString();

        static void Write(LogType type, string condition, string stackTrace)
        {
            if (type == LogType.Log)
                Console.WriteLine(condition);
            else
                Console.Error.WriteLine(type + ": " + condition + (type == LogType.Warning ? "" : Environment.NewLine + stackTrace));
            Application.RaiseLogMessage(condition, stackTrace, type);
        }
    }
}
