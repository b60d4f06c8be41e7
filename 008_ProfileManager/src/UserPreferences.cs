namespace ProfileManager
{
    /// <summary>
    /// Size and position of the main window; the message boxes open at the same place.
    /// </summary>
    public class UserPreferences
    {
        public double WindowTop { get; set; } = 100;
        public double WindowLeft { get; set; } = 100;
        public double WindowHeight { get; set; } = 700;
        public double WindowWidth { get; set; } = 1000;
    }
}
