using System;
using System.IO;
using System.Reflection;

namespace ServiceClient
{
    /// <summary>
    /// Logging helper used by every client of the product.
    /// </summary>
    public static class Utils
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Full path of the client's log file: %ProgramData%\Prilaria\novaPDF major\Logs\Client.log
        /// </summary>
        public static string LogClient = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Prilaria", "novaPDF " + GetMajorVersion(), "Logs", "Client.log");

        /// <summary>
        /// Appends a line (time, level, file:line, message) to a log file.
        /// </summary>
        /// <param name="logFile">Log file path</param>
        /// <param name="file">Source file that logs</param>
        /// <param name="line">Source line that logs</param>
        /// <param name="level">TRACE, INFO, WARNING or ERROR</param>
        /// <param name="message">Text to log</param>
        public static void WriteLog(string logFile, string file, int line, string level, string message)
        {
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}:{3}\t{4}{5}",
                        DateTime.Now, level, file, line, message, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                // logging must never stop the caller
            }
        }

        /// <summary>
        /// Appends a line to a log file when logging is enabled for the module (see LogRegistryMonitor).
        /// </summary>
        /// <param name="logModules">Mask of the modules that log</param>
        /// <param name="moduleID">The module's bit</param>
        /// <param name="isEnabled">Logging is on</param>
        public static void WriteLog(int logModules, int moduleID, bool isEnabled, string logFile, string file, int line, string level, string message)
        {
            WriteLog(logModules, moduleID, isEnabled, logFile, file, line, level, message, null);
        }

        /// <summary>
        /// Appends a line to a log file when logging is enabled for the module, with details after the message.
        /// </summary>
        public static void WriteLog(int logModules, int moduleID, bool isEnabled, string logFile, string file, int line, string level, string message, string details)
        {
            if (!isEnabled || (logModules & moduleID) == 0)
                return;

            WriteLog(logFile, file, line, level, details == null ? message : message + " " + details);
        }

        private static int GetMajorVersion()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Version.Major : 8;
        }
    }
}
