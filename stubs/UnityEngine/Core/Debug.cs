// Stand-in for UnityEngine.Debug: every message goes to standard output and to Application.logMessageReceived
// (condition, stack trace, LogType).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        /// <summary>
        /// The context argument is ignored in this stub; in Unity it links the message to that
        /// object in the Editor's Console.
        /// </summary>
        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            string condition = exception.GetType().FullName + ": " + exception.Message;
            string trace = exception.StackTrace ?? "";
            Console.WriteLine(exception.ToString());
            Application.RaiseLogMessage(condition, trace, LogType.Exception);
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string trace = type == LogType.Log || type == LogType.Warning ? "" : new StackTrace(2, true).ToString();
            switch (type)
            {
                case LogType.Log:
                    Console.WriteLine(text);
                    break;
                case LogType.Warning:
                    Console.WriteLine("Warning: " + text);
                    break;
                default:
                    Console.WriteLine("Error: " + text);
                    break;
            }
            Application.RaiseLogMessage(text, trace, type);
        }
    }
}
