/*
 * Holds each start parameter as the raw string it was given; nothing here parses or checks a
 * value, and a key that was never set leaves its property null.
 */
namespace ProfileManager
{
    /// <summary>
    /// The start parameters, as App.ReadCommandLineParameters reads them from "key=value*key=value".
    /// </summary>
    public class CommandLineParameter
    {
        public string OemID { get; set; }
        public string Port { get; set; }
        public string Mode { get; set; }
        public string SaveGUID { get; set; }
        public string NewGUID { get; set; }
        public string FormName { get; set; }
        public string FilePath { get; set; }
        public string PrinterName { get; set; }
        public string WindowHandle { get; set; }
        public string ActiveProfile { get; set; }
    }
}
