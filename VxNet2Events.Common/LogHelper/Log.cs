/*
 * Formats each message as a line with the local time to the millisecond, the level in brackets and
 * the text. It writes that line to the console and appends it to VxNet2Events.log in the shared
 * data folder. Every public method goes through Write, and both Exception overloads log at ERROR
 * with the exception's full ToString text.
 */
using System;
using System.IO;

namespace VxNet2Events.Common.LogHelper
{
    /// <summary>
    /// Writes each line with its time and level to the console and to a log file beside the
    /// config.
    /// </summary>
    public static class Log
    {
        private static readonly string LogPath = Path.Combine(Helpers.DataFolder, "VxNet2Events.log");
        private static readonly object Lock = new object();

        public static void Debug(string message) => Write("DEBUG", message);

        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message) => Write("ERROR", message);

        public static void Exception(Exception e) => Write("ERROR", e.ToString());

        public static void Exception(string message, Exception e) => Write("ERROR", message + Environment.NewLine + e);

        private static void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            // One lock covers the console and the file, so lines from this process's threads don't
            // interleave.
            lock (Lock)
            {
                Console.WriteLine(line);
                // Made on each write, so logging works before any config has been saved.
                Directory.CreateDirectory(Helpers.DataFolder);
                File.AppendAllText(LogPath, line + Environment.NewLine);
            }
        }
    }
}
