/*
 * Defines three static lookup lists of supported tablets: device class prefixes, numeric
 * manufacturer IDs and model names, with no methods tying them together.
 */
using System.Collections.Generic;

namespace Ixnetec.SignPro.Services.Screens
{
	public static class SupportedTablets
	{
		/// <summary>
		/// Each of these three prefixes begins some entries in Names, though Names also holds other
		/// prefixes such as CTL, PTK and DTC.
		/// </summary>
		public static readonly List<string> DeviceClasses = new List<string>() { "DTU", "DTK", "DTH" };


		/// <summary>
		/// The element type uint matches ScreenInfo.ManufacturerId. The value 4209 appears twice,
		/// which leaves a Contains lookup unaffected but makes Count exceed the number of distinct
		/// IDs.
		/// </summary>
		public static readonly List<uint> DeviceManufacturers = new List<uint>()
		{
			4153, 4167, 4184, 4131, 4128,
			4129, 4185, 4150, 4194, 4208, 4121,
			6821, 4130, 4176, 4147, 4148,
			4193, 4196, 4200, 4209, 4210,
			4209,
			4160, 4145, 4146, 4136, 4137, 4144,
			4164, 4169, 4197, 4192, 4195, 4166,
			4151, 4152, 4163, 4168, 4161, 4162,
			4178, 4179, 4198, 4199, 4180, 4181,
			4182, 4183, 4132, 4133, 4134, 4135,
			4244, 4245, 4246, 4247, 4217, 4231,
			4224, 4232, 4354, 4355
		};

		/// <summary>
		/// Entries are mostly hyphenated model codes, but a few have no hyphen, so a
		/// List&lt;string&gt;.Contains lookup needs the exact spelling and case.
		/// </summary>
		public static readonly List<string> Names = new List<string>()
		{
			"CTL-480", "CTL-680", "CTL-490", "CTL-690", "CTL-4100", "CTL-6100", "CTL-4100WL", "CTL-6100WL", "CTL-472", "CTL-672", "CTL-471", "CTL-671",

			"CTH-480", "CTH-680", "CTH-490", "CTH-690",
			
			"PTK-440", "PTK-640", "PTK-840", "PTK-1240", "PTK-540WL", "PTK-450", "PTK-650", 
			"PTH-450", "PTH-650", "PTH-850", "PTH-451", "PTH-651", "PTH-851", "PTH-460", "PTH-660", "PTH-860",
			"DTU-1031", "DTU-1031X", "DTU-1031AX", "DTU-1141", "DTU-1141B", "DTU-1631", "DTU-1931", "DTU-2231",
			"DTH-1152", "DTH-2242", "DTH-2452", 
			"DTC133", 
			"DTZ-1201W", 
			"DTK-2100", "DTK-1651", "DTK-2241", "DTK-2451", "DTK-1660E", "DTK-1300", 
			"DTK-2400", "DTK-2200", "DTK-2700", "DTK-1660", "DTK-2260", "DTK-2420", 
			"DTH-1300", "DTH-2200", "DTH-2700", "DTH-A1300", "DTH-W1300", "DTH-W1310", "DTH-W1320",
			"DTH-W1620", "DTH-W1321", "DTH-W1621", "DTH-1320", "DTH-1620", "DTH-2420", "DTH-3220", "DTH-2400",
			"WLRECV",

			"EKCMOD", "EKR-100", "DTH134", "DTC121", "DTH135"
		};
	}
}
