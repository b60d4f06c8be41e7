/*
 * Checks that IsDocumentCertificationActive and CurrentCertificationLevel of
 * SignatureSettingsService move together: turning certification off gives None, and turning it on
 * again gives FormFieldFilling whatever level was set before.
 */
using System;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services;
using Xunit;

namespace SignPro.Tests
{
    public class SignatureSettingsServiceTests : IDisposable
    {
        private readonly SignatureSettingsService _service = new SignatureSettingsService();
        /// <summary>
        /// The level found before the test; the setting is shared, so Dispose writes it back.
        /// </summary>
        private readonly CertificationLevel _previousLevel;

        public SignatureSettingsServiceTests()
        {
            TestEnvironment.Isolate();
            _previousLevel = _service.CurrentCertificationLevel;
        }

        /// <summary>
        /// The other tests find the setting as it was.
        /// </summary>
        public void Dispose()
        {
            _service.CurrentCertificationLevel = _previousLevel;
        }

        [Fact]
        public void CertificationTurnedOffSignsAtLevelNoneAndTurnedOnAgainAtTheDefaultLevel()
        {
            // A second service beside _service; both are expected to work on the same stored
            // setting, which Dispose restores through _service.
            var service = new SignatureSettingsService { CurrentCertificationLevel = CertificationLevel.NoChanges };

            service.IsDocumentCertificationActive = false;
            Assert.Equal(CertificationLevel.None, service.CurrentCertificationLevel);

            service.IsDocumentCertificationActive = true;
            // NoChanges was set before, yet turning certification back on gives FormFieldFilling
            // rather than the earlier level.
            Assert.Equal(CertificationLevel.FormFieldFilling, service.CurrentCertificationLevel);
            Assert.True(service.IsDocumentCertificationActive);
        }
    }
}
