/*
 * Wraps the Win32 display calls the screen services use. GetMonitorsInfo sizes two buffers with
 * GetDisplayConfigBufferSizes and fills them with QueryDisplayConfig for active paths. It then
 * asks DisplayConfigGetDeviceInfo for each path's target (EDID ids and friendly name) and source
 * (GDI device name), and joins the two into one ScreenInfo. GetCurrentSettings reads a screen's
 * current DEVMODE through EnumDisplaySettings, and MonitorFromPoint with GetDpiForMonitor let a
 * caller find the DPI at a point. The private structs mirror native layouts, so their field order
 * and sizes must stay as declared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ixnetec.SignPro.Services.Screens
{
    /// <summary>
    /// Win32 display queries: the monitors with their EDID names and ids (QueryDisplayConfig), a
    /// screen's current mode, and the DPI of the monitor at a point.
    /// </summary>
    public static class W32ScreenImports
    {
        /// <summary>
        /// Selects which DPI GetDpiForMonitor reports; these values go to the native call
        /// unchanged, so they must not be renumbered.
        /// </summary>
        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2
        }

        /// <summary>
        /// A locally unique adapter id held as two halves; it is copied from each path into the
        /// device-info request headers and into ScreenInfo.AdapterId.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        /// <summary>
        /// Every active monitor: DevicePath is its GDI device name (as Screen.DeviceName gives it),
        /// ManufacturerId the EDID manufacturer id in the upper 16 bits and product code in the lower.
        /// </summary>
        public static IEnumerable<ScreenInfo> GetMonitorsInfo()
        {
            // If either query fails, an empty list is returned, so callers see no monitors instead
            // of an exception.
            var monitors = new List<ScreenInfo>();
            if (GetDisplayConfigBufferSizes(QdcOnlyActivePaths, out uint pathCount, out uint modeCount) != 0)
                return monitors;
            // The counts set the array sizes; QueryDisplayConfig may lower them through ref, and
            // the loop below reads the updated pathCount.
            var paths = new DISPLAYCONFIG_PATH_INFO[pathCount];
            var modes = new DISPLAYCONFIG_MODE_INFO[modeCount];
            if (QueryDisplayConfig(QdcOnlyActivePaths, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero) != 0)
                return monitors;

            // There is one entry per path; a path whose target or source query fails is skipped,
            // so the result can hold fewer monitors than paths.
            for (int i = 0; i < pathCount; i++)
            {
                var target = new DISPLAYCONFIG_TARGET_DEVICE_NAME();
                // The header's type picks which record the call fills, and size tells the call how
                // large that record is.
                target.header.type = DisplayConfigGetTargetName;
                target.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_TARGET_DEVICE_NAME));
                target.header.adapterId = paths[i].targetInfo.adapterId;
                target.header.id = paths[i].targetInfo.id;
                // The source record is keyed by the path's own source ids; it yields the GDI
                // device name that Screen.DeviceName matches.
                var source = new DISPLAYCONFIG_SOURCE_DEVICE_NAME();
                source.header.type = DisplayConfigGetSourceName;
                source.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_SOURCE_DEVICE_NAME));
                source.header.adapterId = paths[i].sourceInfo.adapterId;
                source.header.id = paths[i].sourceInfo.id;
                if (DisplayConfigGetDeviceInfo(ref target) != 0 || DisplayConfigGetDeviceInfo(ref source) != 0)
                    continue;

                monitors.Add(new ScreenInfo
                {
                    AdapterId = paths[i].targetInfo.adapterId,
                    ManufacturerId = ((uint)target.edidManufactureId << 16) | target.edidProductCodeId,
                    FriendlyName = target.monitorFriendlyDeviceName,
                    DevicePath = source.viewGdiDeviceName
                });
            }
            return monitors;
        }

        /// <summary>The screen's current display mode.</summary>
        public static DEVMODE GetCurrentSettings(Screen screen)
        {
            // dmSize must be set before the call so the native side knows how large the struct is.
            // The return value is not checked, so on failure the caller gets whatever the struct
            // then holds.
            var mode = new DEVMODE { dmSize = (short)Marshal.SizeOf(typeof(DEVMODE)) };
            EnumDisplaySettings(screen.DeviceName, EnumCurrentSettings, ref mode);
            return mode;
        }

        /// <summary>
        /// Returns an HRESULT as IntPtr; dpiX and dpiY are meaningful only when it is zero.
        /// </summary>
        [DllImport("Shcore.dll")]
        public static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, [Out] out uint dpiX, [Out] out uint dpiY);

        /// <summary>
        /// dwFlags chooses which monitor is returned when the point lies on none.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

        /// <summary>
        /// Mirrors the native display DEVMODE using the display fields of its union; the field
        /// order and the 32-character strings must match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// Restricts QueryDisplayConfig and GetDisplayConfigBufferSizes to active paths.
        /// </summary>
        private const uint QdcOnlyActivePaths = 2;
        private const int DisplayConfigGetSourceName = 1;
        private const int DisplayConfigGetTargetName = 2;
        /// <summary>
        /// Passed as modeNum to EnumDisplaySettings to read the current mode instead of a numbered
        /// one.
        /// </summary>
        private const int EnumCurrentSettings = -1;

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_RATIONAL
        {
            public uint Numerator;
            public uint Denominator;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint outputTechnology;
            public uint rotation;
            public uint scaling;
            public DISPLAYCONFIG_RATIONAL refreshRate;
            public uint scanLineOrdering;
            public int targetAvailable;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        /// <summary>A mode: its type, target and adapter, then a 48-byte union this code does not read.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_MODE_INFO
        {
            public uint infoType;
            public uint id;
            public LUID adapterId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] modeInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public int type;
            public uint size;
            public LUID adapterId;
            public uint id;
        }

        /// <summary>
        /// The 64- and 128-character buffers match the native fixed-size arrays; monitorDevicePath
        /// is filled but not read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public uint flags;
            public uint outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string monitorDevicePath;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string viewGdiDeviceName;
        }

        [DllImport("User32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        /// <summary>
        /// The counts are in-out: on return they hold how many elements were written.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
            ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        /// <summary>
        /// Two overloads bind the same native function, one per record type, so each call marshals
        /// the right struct by reference.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName);

        [DllImport("User32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME deviceName);

        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);
    }
}
