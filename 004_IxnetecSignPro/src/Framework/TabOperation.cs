namespace Ixnetec.SignPro.Framework
{
	/// <summary>
	/// What the settings page is asked to prepare when it is navigated to.
	/// </summary>
	public enum TabOperation
	{
		None,
		PrepareLicenseUpdate
	}
}
