/*
 * Holds one display's adapter ID, manufacturer ID, friendly name and device path as settable
 * properties.
 */
namespace Ixnetec.SignPro.Services.Screens
{
	public class ScreenInfo
	{
		public W32ScreenImports.LUID AdapterId { get; set; }
		public uint ManufacturerId { get; set; }
		public string FriendlyName { get; set; }
		public string DevicePath { get; set; }
	}
}
