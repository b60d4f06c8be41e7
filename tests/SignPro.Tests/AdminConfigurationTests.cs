/*
 * Writes administratorConfig.xml into a fresh folder, makes that folder the current directory, and
 * runs AdminConfigurationXmlService.ApplyAdminConfiguration. It then checks Settings.Default, the
 * licence status and the errors collected by a recording logger. The tests expect three rules.
 * Each valid element sets its setting together with its Disable…UI lock. One invalid value makes
 * the call return false, clear every lock and log a rollback message. A file declaring a DTD is
 * refused. Dispose restores the previous current directory, because each test changes that
 * process-wide value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Licensing;
using Xunit;

namespace SignPro.Tests
{
    public class AdminConfigurationTests : IDisposable
    {
        /// <summary>
        /// Keeps only error messages, so that tests can look for exact texts. The formatted
        /// overloads are expanded with string.Format, and the exception overloads record only the
        /// message. Every other call is discarded.
        /// </summary>
        private sealed class Logger : ILogger
        {
            public List<string> Errors { get; } = new List<string>();

            public string LogFileAbsolutePath => null;

            public LogLevel Level { get; set; }

            public void Information(string msg) { }

            public void Information(string format, params object[] data) { }

            public void Warning(string msg) { }

            public void Warning(string format, params object[] data) { }

            public void Error(string msg) => Errors.Add(msg);

            public void Error(string format, params object[] data) => Errors.Add(string.Format(format, data));

            public void Error(Exception ex, string msg) => Errors.Add(msg);

            public void Error(Exception ex, string format, params object[] data) => Errors.Add(string.Format(format, data));

            public void Write(string format, params object[] data) { }

            public void ForceWrite(string format, params object[] data) { }
        }

        /// <summary>
        /// Captured at construction, before the constructor changes the current directory, so that
        /// Dispose can restore it.
        /// </summary>
        private readonly string _previousDirectory = Environment.CurrentDirectory;
        private readonly string _folder;
        private readonly Logger _logger = new Logger();

        public AdminConfigurationTests()
        {
            // A new GUID-named subfolder under TestEnvironment.Isolate's folder for each test
            // instance; the config file is written here.
            _folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Isolate(), "admin-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previousDirectory;
        }

        /// <summary>
        /// Wraps the given elements in an AdminConfiguration root, writes the file and returns the
        /// result of a new service built on the JwtLicenseService singleton and the recording
        /// logger.
        /// </summary>
        private bool Apply(string elements)
        {
            File.WriteAllText(Path.Combine(_folder, "administratorConfig.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AdminConfiguration>" + elements + "</AdminConfiguration>");
            return new AdminConfigurationXmlService(JwtLicenseService.Instance, _logger, null).ApplyAdminConfiguration();
        }

        [Fact]
        public void EachConfiguredSettingIsAppliedAndLocked()
        {
            string saveLocation = Path.Combine(_folder, "Signed");

            // "300,100" gives a width of 300 and a height of 100, and lower-case "iso" is expected
            // to map to SignatureFormat.ISO.
            bool applied = Apply($"<DocumentsSaveLocation>{saveLocation}</DocumentsSaveLocation>" +
                "<SignatureMinimumSize>300,100</SignatureMinimumSize>" +
                "<SignatureFormat>iso</SignatureFormat>" +
                "<IsSignatureInformationDisplayed>false</IsSignatureInformationDisplayed>");

            Assert.True(applied);
            // A save location that did not exist is expected to be created.
            Assert.True(Directory.Exists(saveLocation));
            Assert.Equal(saveLocation, Settings.Default.DocumentsSaveLocation);
            Assert.True(Settings.Default.DisableDocumentsSaveLocationSettingUI);
            Assert.Equal(300f, Settings.Default.MinSignatureWidth);
            Assert.Equal(100f, Settings.Default.MinSignatureHeight);
            Assert.True(Settings.Default.DisableSignatureMinimumSizeUI);
            Assert.Equal(SignatureFormat.ISO, Settings.Default.SignatureFormat);
            Assert.True(Settings.Default.DisableSignatureFormatSettingsUI);
            Assert.False(Settings.Default.IsSignatureInformationDisplayed);
            Assert.True(Settings.Default.DisableIsSignatureInformationDisplayedUI);
            // No licence element is given, so its lock stays off and the status is expected to be
            // Lite.
            Assert.False(Settings.Default.DisableLicenceSettingsUI);
            Assert.Equal(LicenceStatus.Lite, ((ILicenseService)JwtLicenseService.Instance).LicenceStatus);
        }

        [Fact]
        public void OneInvalidValueRollsBackEveryLock()
        {
            bool applied = Apply($"<DocumentsSaveLocation>{_folder}</DocumentsSaveLocation>" +
                "<SignatureMinimumSize>0,100</SignatureMinimumSize>");

            Assert.False(applied);
            Assert.Equal(_folder, Settings.Default.DocumentsSaveLocation);
            Assert.False(Settings.Default.DisableDocumentsSaveLocationSettingUI);
            Assert.False(Settings.Default.DisableSignatureMinimumSizeUI);
            Assert.Contains("administratorConfig: Rolling back settings", _logger.Errors);
        }

        [Fact]
        public void AFileDeclaringADtdIsRefused()
        {
            // The DTD declares an entity that the element then uses; the whole file is expected to
            // be refused.
            File.WriteAllText(Path.Combine(_folder, "administratorConfig.xml"),
                "<?xml version=\"1.0\"?>\n<!DOCTYPE AdminConfiguration [<!ENTITY path \"C:\\\">]>\n<AdminConfiguration><DocumentsSaveLocation>&path;</DocumentsSaveLocation></AdminConfiguration>");

            bool applied = new AdminConfigurationXmlService(JwtLicenseService.Instance, _logger, null).ApplyAdminConfiguration();

            Assert.False(applied);
            Assert.False(Settings.Default.DisableDocumentsSaveLocationSettingUI);
            // The service must log some error of its own, not only the rollback line.
            Assert.Contains(_logger.Errors, e => e.StartsWith("administratorConfig: ") && e != "administratorConfig: Rolling back settings");
        }
    }
}
