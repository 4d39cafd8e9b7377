// Stand-in for the vendor's Box.Utilities library (not served by any registry): logging, the
// metrics endpoint constant and the component names, with only the members this project calls.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Box.Utilities
{
    /// <summary>
    /// Writes one line a call, time, level and text, to standard output. The bool that most calls
    /// pass has no meaning that the callers show; it is accepted and ignored.
    /// </summary>
    public static class Logging
    {
        public enum LogLevel { Debug, Info, Warning, Error, Fatal }

        public static void Log(string message, LogLevel level)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }

        public static void Debug(string message, bool option) { Log(message, LogLevel.Debug); }

        public static void Info(string message, bool option) { Log(message, LogLevel.Info); }

        public static void Warning(string message, bool option) { Log(message, LogLevel.Warning); }

        public static void Error(string message, bool option) { Log(message, LogLevel.Error); }

        public static void LogException(Exception exception, string where, LogLevel level, bool option)
        {
            Log($"{where}: {exception}".Replace(Environment.NewLine, " "), level);
        }

        /// <summary>
        /// The type and method that called this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetModuleAndMethodName()
        {
            MethodBase caller = new StackFrame(1).GetMethod();
            return caller.DeclaringType?.FullName + "." + caller.Name;
        }
    }

    public static class Constants
    {
        /// <summary>
        /// Kept for the metrics sender; the stand-in uploads nothing to it.
        /// </summary>
        public const string MetricsEndpoint = "https://localhost/metrics";
    }

    public static class BoxComponent
    {
        public enum Components { Plugins }
    }
}
