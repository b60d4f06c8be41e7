namespace Ixnetec.SignPro.Framework
{
	/// <summary>
	/// Contains the names of the regions defined in the application
	/// </summary>
	public static class Regions
	{
		/// <summary>
		/// Main region name (located in the MainWindow)
		/// </summary>
		public static readonly string MainRegion = "MainWindowContentRegion";

		/// <summary>
		/// Title bar region name (located in the MainWindow)
		/// </summary>
		public static readonly string MainTitleBarRegion = "MainWindowTitleBarRegion";

		/// <summary>
		/// Main content region name (located in the Main page)
		/// </summary>
		public static readonly string MainPageContentRegion = nameof(MainPageContentRegion);

		/// <summary>
		/// Popup content region name (located in the Main page). Used as multiple regions are needed to show popups in the main page.
		/// </summary>
		public static readonly string PopupContentRegion = nameof(PopupContentRegion);
	}
}
