using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ixnetec.SignPro.Services.Screens;

namespace Ixnetec.SignPro.Services.Extensions
{
    /// <summary>
    /// Screen extensions
    /// </summary>
    public static class ScreenExtensions
    {
        /// <summary>
        /// Gets the screen Monitor device name
        /// </summary>
        /// <param name="screen">Device screen</param>
        /// <returns>Monitor device name</returns>
        public static string DeviceFriendlyName(this Screen screen)
        {
            // Screen.DeviceName is matched against the monitor's device path; no match gives an
            // empty name.
            var currentMonitor = W32ScreenImports.GetMonitorsInfo().FirstOrDefault(mi => mi.DevicePath == screen.DeviceName);

            if (currentMonitor == null)
            {
                return string.Empty;
            }

            return currentMonitor.FriendlyName;
        }

        /// <summary>
        /// Gets the screen Monitor device manufacturer identifier
        /// </summary>
        /// <param name="screen">Device screen</param>
        /// <returns>Monitor device manufacturer identifier</returns>
        public static uint DeviceManufacturerID(this Screen screen)
        {
            IEnumerable<ScreenInfo> monitors = W32ScreenImports.GetMonitorsInfo();
            W32ScreenImports.GetCurrentSettings(screen);
            // Returns 0 when no monitor matches, which fails the vendor check in IsIxnetecDevice.
            var currentMonitor = monitors.FirstOrDefault(mi => mi.DevicePath == screen.DeviceName);

            if (currentMonitor == null)
            {
                return 0;
            }

            return currentMonitor.ManufacturerId;
        }

        /// <summary>
        /// Gets the Dpi
        /// </summary>
        /// <param name="screen">Input screen</param>
        /// <param name="dpiType">Dpi type</param>
        /// <param name="dpiX">Dpi X</param>
        /// <param name="dpiY">Dpi Y</param>
        public static void GetDpi(this Screen screen, W32ScreenImports.DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            // Sampling one pixel inside the top-left corner keeps the point on this screen; the
            // flag 2 makes the lookup return the nearest monitor instead of null.
            W32ScreenImports.GetDpiForMonitor(
                W32ScreenImports.MonitorFromPoint(new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2),
                dpiType, out dpiX, out dpiY);
        }

        /// <summary>
        /// Checks to see if the screen is a ixnetec
        /// </summary>
        /// <param name="screen">Device screen</param>
        /// <returns>True if the screen is a Ixnetec device, otherwise false</returns>
        public static bool IsIxnetecDevice(this Screen screen)
        {
            var manufacturerId = screen.DeviceManufacturerID();

            const ushort IXNETEC_VENDOR_ID = 9052;

            // The upper 16 bits hold the vendor and the lower 16 bits the product, so the vendor
            // is checked before the product is looked up.
            if (manufacturerId >> 16 != IXNETEC_VENDOR_ID)
            {
                return false;
            }

            // The cast keeps only the lower 16-bit product code.
            if (SupportedTablets.DeviceManufacturers.Contains((ushort)manufacturerId))
            {
                return true;
            }

            // PRO-595 - Check for Friendly name containing Device Classes to Automatically determine Signature devices

            foreach (var deviceClass in SupportedTablets.DeviceClasses)
            {
                // Models not listed by product code are still accepted when the friendly name
                // contains a known device class; the match is case-sensitive.
                if (screen.DeviceFriendlyName().Contains(deviceClass))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
