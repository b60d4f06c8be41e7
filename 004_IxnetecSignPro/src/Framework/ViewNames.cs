namespace Ixnetec.SignPro.Framework
{
	/// <summary>
	/// Names of the views that are navigated to or reported by name.
	/// </summary>
	public static class ViewNames
	{
		public const string MainPageView = "MainPageView";
		public const string SettingsPageView = "SettingsPageView";
		public const string MessageDialogView = "MessageDialogView";
		public const string MainPageTitleBarButtons = "MainPageTitleBarButtons";
		public const string SettingsPageTitleBarButtons = "SettingsPageTitleBarButtons";
	}
}
