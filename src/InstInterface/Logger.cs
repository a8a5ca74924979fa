/*
 * Appends one line per call to a single file, stamped to the millisecond and tagged with a level.
 * Every overload funnels into Append, whose lock serialises writers within this process.
 */
using System;
using System.IO;

namespace InstInterface
{
    /// <summary>
    /// Writes timestamped lines to one log file in the temp folder, shared by all threads.
    /// </summary>
    public static class Logger
    {
        public enum MessageStatus
        {
            Ok
        }

        private static readonly object s_Lock = new object();
        private static readonly string s_LogPath = Path.Combine(Path.GetTempPath(), "SupportLib.log");

        public static void Write(string message)
        {
            Append("INFO", message);
        }

        public static void Write(string message, Exception ex)
        {
            // The exception's ToString, including its stack trace, follows on a new line, so one
            // entry can span several lines.
            Append("ERROR", message + Environment.NewLine + ex);
        }

        public static void Write(string message, MessageStatus status)
        {
            // Uses the enum name in upper case, so MessageStatus.Ok is logged as [OK].
            Append(status.ToString().ToUpper(), message);
        }

        public static void WriteW(string message)
        {
            Append("WARN", message);
        }

        public static void WriteE(string message)
        {
            Append("ERROR", message);
        }

        private static void Append(string level, string message)
        {
            lock (s_Lock)
            {
                File.AppendAllText(s_LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
