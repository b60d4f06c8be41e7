namespace Ixnetec.SignPro.Services.AutoMeasurement
{
    /// <summary>
    /// The static form of AutoMeasurement.Client that callers import with a using directive; it
    /// hands every call to that client.
    /// </summary>
    public static class Client
    {
        public static void TrackEvent(string action, string sender, string label = null)
        {
            global::Ixnetec.SignPro.AutoMeasurement.Client.TrackEvent(action, sender, label);
        }

        public static void TrackScreenView(string viewName)
        {
            global::Ixnetec.SignPro.AutoMeasurement.Client.TrackScreenView(viewName);
        }
    }
}
