/*
 * Appends one timestamped line per call to a log file and swallows any failure to write. A lock
 * keeps concurrent writers apart. The path is fileName, or folderName plus prinoria.log when
 * fileName is empty. Startup sets both fields before it logs anything.
 */
using System;
using System.IO;

namespace PrinoRia
{
    public class Logger
    {
        public static string fileName = "";
        public static string folderName = "";
        private static bool debugMode = false;
        private static readonly object sync = new object();

        public static void SetDebugMode()
        {
            debugMode = true;
        }

        public static void Log(string message)
        {
            Write("", message);
        }

        public static void Log(Exception exc)
        {
            // Gives the full text with the stack trace only after SetDebugMode, and otherwise only
            // the type name and message.
            Write("Exception: ", debugMode ? exc.ToString() : exc.GetType().Name + ": " + exc.Message);
        }

        public static void LogError(string message)
        {
            Write("Error: ", message);
        }

        private static void Write(string kind, string message)
        {
            try
            {
                string file = fileName != "" ? fileName : folderName + "prinoria.log";
                lock (sync)
                {
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + kind + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
