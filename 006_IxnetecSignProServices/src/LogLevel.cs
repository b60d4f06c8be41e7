namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// Logging levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// No logging.
        /// </summary>
        Off,

        /// <summary>
        /// Log errors and exceptions.
        /// </summary>
        Error,

        /// <summary>
        /// Log errors and exceptions and warnings.
        /// </summary>
        Warning,

        /// <summary>
        /// Log errors and exceptions and warnings and informations messages.
        /// </summary>
        Info,

        /// <summary>
        /// Log as much as possible.
        /// </summary>
        Verbose
    }
}
