namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// A basic logging interface.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// The log file's absolute path.
        /// </summary>
        string LogFileAbsolutePath { get; }

        /// <summary>
        /// Gets or sets the logging level.
        /// </summary>
        LogLevel Level { get; set; }

        /// <summary>
        /// Logs a message. Basic method.
        /// </summary>
        void Information(string msg);

        /// <summary>
        /// Logs a message. Advanced method.
        /// </summary>
        void Information(string format, params object[] data);

        /// <summary>
        /// Logs a warning message. Basic method.
        /// </summary>
        void Warning(string msg);

        /// <summary>
        /// Logs a warning message. Advanced method.
        /// </summary>
        void Warning(string format, params object[] data);

        /// <summary>
        /// Logs an error message. Basic method.
        /// </summary>
        void Error(string msg);

        /// <summary>
        /// Logs an error message. Advanced method.
        /// </summary>
        void Error(string format, params object[] data);

        /// <summary>
        /// Logs an exception and error message. Basic method.
        /// </summary>
        void Error(System.Exception ex, string msg);

        /// <summary>
        /// Logs an error message. Advanced method.
        /// </summary>
        void Error(System.Exception ex, string format, params object[] data);

        /// <summary>
        /// Logs a message any time logging is enabled.
        /// </summary>
        void Write(string format, params object[] data);


        /// <summary>
        /// Forces a log message to write.
        /// </summary>
        void ForceWrite(string format, params object[] data);
    }
}
