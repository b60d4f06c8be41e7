// Stand-in for ServiceClient.Utils, the client library's logger: appends lines to a log file.
using System;
using System.IO;

namespace ServiceClient
{
    public static class Utils
    {
        public static readonly string LogClient = "ProfileManager";

        private static string logFolder = Path.GetTempPath();

        /// <summary>Moves the logs to %LocalAppData%\WafService\Logs; they stay in %TEMP% if that fails.</summary>
        public static bool TryInitializeLogging()
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WafService", "Logs");
                Directory.CreateDirectory(folder);
                logFolder = folder;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void WriteLog(string client, string sourceFile, int line, string level, string message)
        {
            try
            {
                File.AppendAllText(Path.Combine(logFolder, client + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + sourceFile + ":" + line + " " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
