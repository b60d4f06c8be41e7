/*
 * Checks AppStartup's two start-up decisions. GetRoute picks the first screen from the
 * command-line argument and from whether first-run setup is completed. RestoreLicence sets the
 * licence service's status from the stored settings. The constructor calls TestEnvironment.Isolate
 * before each test.
 */
using System;
using System.IO;
using Ixnetec.SignPro;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services.Licensing;
using Xunit;

namespace SignPro.Tests
{
    public class AppStartupTests
    {
        public AppStartupTests()
        {
            TestEnvironment.Isolate();
        }

        [Theory]
        [InlineData("eyJDb25maWd1cmF0aW9uIjp7fX0=", true, "EnterpriseApi")]
        [InlineData("contract.pdf", true, "OpenFile")]
        [InlineData(null, false, "FirstRun")]
        [InlineData(null, true, "Library")]
        public void TheCommandLineAndTheFirstRunChooseTheFirstScreen(string argument, bool isFteCompleted, string route)
        {
            // Compared through ToString, so the expected strings must match the StartRoute member
            // names.
            Assert.Equal(route, AppStartup.GetRoute(argument, isFteCompleted).ToString());
        }

        [Fact]
        public void AnExistingFileWithoutExtensionIsOpened()
        {
            string path = Path.Combine(TestEnvironment.Isolate(), "contract");
            File.WriteAllBytes(path, new byte[0]);

            // An existing file wins over the unfinished first run, even without an extension.
            Assert.Equal(StartRoute.OpenFile, AppStartup.GetRoute(path, false));
        }

        [Fact]
        public void TheStoredEvaluationModeIsRestored()
        {
            // With no stored licence code, the stored Evaluation status is expected to come back.
            Settings.Default.LicenceCode = "";
            Settings.Default.LicenceStatus = LicenceStatus.Evaluation;
            ILicenseService licenseService = JwtLicenseService.Instance;

            // RestoreLicence returns a task, and Wait blocks until the status has been set.
            AppStartup.RestoreLicence(licenseService).Wait();

            Assert.Equal(LicenceStatus.Evaluation, licenseService.LicenceStatus);
        }

        [Fact]
        public void AStoredLicenceTheValidatorRefusesStartsInLiteMode()
        {
            // A code the validator refuses falls back to Lite, even though Full was stored.
            Settings.Default.LicenceCode = "not-a-licence";
            Settings.Default.ActivationToken = "";
            Settings.Default.LicenceStatus = LicenceStatus.Full;
            ILicenseService licenseService = JwtLicenseService.Instance;

            AppStartup.RestoreLicence(licenseService).Wait();

            Assert.Equal(LicenceStatus.Lite, licenseService.LicenceStatus);
        }
    }
}
