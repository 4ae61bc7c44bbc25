using System;
using System.IO;

namespace Ax5Helpers
{
    public static class LogHelp
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// The log sits beside the assembly, so that folder must be writable.
        /// </summary>
        private static readonly string LogPath = Path.Combine(Utilities.GetApplicationRootPath(), "Ax5Agent.log");

        public static void Debug(string message) => Write("DEBUG", message);

        public static void Error(string message) => Write("ERROR", message);

        /// <summary>
        /// The exception text is appended right after the message, with no separator.
        /// </summary>
        public static void Error(string message, Exception ex) => Write("ERROR", message + ex);

        private static void Write(string level, string message)
        {
            // Serializes appends from concurrent threads in this process only.
            lock (Sync)
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
        }
    }
}
