namespace Ixnetec.SignPro
{
    /// <summary>
    /// This class is solely used to maintain source code compatibility.
    /// </summary>
    public class MockedMeasurementAnalyticsClient
    {
        /// <summary>
        /// No-op. Calls are accepted and discarded.
        /// </summary>
        public void TrackEvent(string action, string viewName, string label = null) { }
        public void TrackScreenView(string viewName) { }
    }

    /// <summary>
    /// This class is solely used to maintain source code compatibility.
    /// </summary>
    public static class AutoMeasurement
    {
        /// <summary>
        /// Initialised once, so callers never see null.
        /// </summary>
        public static MockedMeasurementAnalyticsClient Client { get; private set; } = new MockedMeasurementAnalyticsClient();
        /// <summary>
        /// No-op. The flag is not stored.
        /// </summary>
        public static void SetOptOut(bool optOutFlag) { }
    }
}
