/*
 * Makes construction of every derived class depend on a license: the base constructor throws
 * unless either of two license checks succeeds.
 */
using System;

namespace Ixnetec.IDML {
	public class LicensedConstructor {
		private readonly string BAXTER_LICENSE_STRING = "BAXTER_ACCESS";
		private readonly string IDML_LICENSE_STRING = "IDML_ACCESS";

		internal LicensedConstructor() {
			var access = false;

			/*
			 * Allow license for either IDML or BAXTER to use IDML functionality
			 */
			if (Utility.checkLicense(BAXTER_LICENSE_STRING)) {
				access = true;
			}

			// Both checks run, even when the first one succeeds.
			if (Utility.checkLicense(IDML_LICENSE_STRING)) {
				access = true;
			}

			if (!access) {
				throw new Exception("The provided License does not have rights to use IDML.");
			}
		}
	}
}
