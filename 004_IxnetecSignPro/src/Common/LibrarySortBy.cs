namespace Ixnetec.SignPro.Common
{
	/// <summary>
	/// How a library category is ordered; the choice is kept per category in the settings.
	/// </summary>
	public enum LibrarySortBy
	{
		Date,
		Name
	}
}
