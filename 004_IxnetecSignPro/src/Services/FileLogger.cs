/*
 * Writes timestamped lines to one log file that stays open for the logger's lifetime, filtered by
 * a Level that can be changed at any time. The level methods format their arguments and pass
 * through Log, which compares the message's level with Level. Write ignores the level unless it is
 * Off, and ForceWrite ignores it entirely. Every line goes through Append under one lock, with
 * AutoFlush, so lines from different threads don't interleave and readers see each line at once.
 */
using System;
using System.IO;
using Ixnetec.SignPro.Common;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// Appends to SignPro.log beside the data folder (not in it: the data folder is moved there
    /// from its legacy place only while it doesn't exist). The file stays open from the logger's
    /// creation on, and others may read it meanwhile: the enterprise API uploads it.
    /// </summary>
    public sealed class FileLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Serialises Append across threads, so that two messages never mix within a line.
        /// </summary>
        private readonly object _lock = new object();
        private readonly StreamWriter _writer;

        /// <summary>
        /// The log's folder is the parent of the data folder's full path: a data folder
        /// "C:\App\Data" gives "C:\App\SignPro.log".
        /// </summary>
        public FileLogger() : this(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Constants.DataFolder)), "SignPro.log"))
        {
        }

        internal FileLogger(string path)
        {
            LogFileAbsolutePath = Path.GetFullPath(path);
            // Creating the folder first keeps the FileStream from failing on a missing directory;
            // it does nothing when the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(LogFileAbsolutePath));
            // Append creates the file when it is absent and starts writing at its end, and
            // ReadWrite sharing lets other handles open the file while this one holds it.
            _writer = new StreamWriter(new FileStream(LogFileAbsolutePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                AutoFlush = true
            };
        }

        public string LogFileAbsolutePath { get; }

        /// <summary>
        /// A message is written only when Level compares greater than or equal to the message's own
        /// level, so the filter depends on the order of the LogLevel values.
        /// </summary>
        public LogLevel Level { get; set; } = LogLevel.Info;

        public void Information(string msg) => Log(LogLevel.Info, "INFO", msg);

        public void Information(string format, params object[] data) => Information(string.Format(format, data));

        public void Warning(string msg) => Log(LogLevel.Warning, "WARNING", msg);

        public void Warning(string format, params object[] data) => Warning(string.Format(format, data));

        public void Error(string msg) => Log(LogLevel.Error, "ERROR", msg);

        public void Error(string format, params object[] data) => Error(string.Format(format, data));

        /// <summary>
        /// The exception's text follows the message on the next lines.
        /// </summary>
        public void Error(Exception ex, string msg) => Error(msg + Environment.NewLine + ex);

        public void Error(Exception ex, string format, params object[] data) => Error(ex, string.Format(format, data));

        public void Write(string format, params object[] data)
        {
            // These lines carry an empty kind, so the timestamp is followed by two spaces and then
            // the message.
            if (Level != LogLevel.Off)
            {
                Append(string.Empty, string.Format(format, data));
            }
        }

        /// <summary>
        /// Written even when Level is Off.
        /// </summary>
        public void ForceWrite(string format, params object[] data) => Append(string.Empty, string.Format(format, data));

        public void Dispose() => _writer.Dispose();

        private void Log(LogLevel level, string kind, string message)
        {
            if (Level >= level)
            {
                Append(kind, message);
            }
        }

        private void Append(string kind, string message)
        {
            lock (_lock)
            {
                // Local time to the millisecond, then the kind and the message, separated by
                // single spaces.
                _writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {kind} {message}");
            }
        }
    }
}
