using System;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Xunit;

namespace SignPro.Tests
{
    public class SignatureSettingsServiceTests : IDisposable
    {
        private readonly SignatureSettingsService _service = new SignatureSettingsService();
        private readonly (CertificationLevel, string, PdfDocumentMode, bool, SignatureFormat) _previousValues;

        public SignatureSettingsServiceTests()
        {
            TestEnvironment.Isolate();
            _previousValues = (_service.CurrentCertificationLevel, _service.DefaultEncryptionCertificatePath,
                _service.DefaultPdfDocumentMode, _service.IsEncryptionEnabled, _service.SignatureFormat);
        }

        /// <summary>
        /// The other tests find the settings as they were.
        /// </summary>
        public void Dispose()
        {
            (_service.CurrentCertificationLevel, _service.DefaultEncryptionCertificatePath,
                _service.DefaultPdfDocumentMode, _service.IsEncryptionEnabled, _service.SignatureFormat) = _previousValues;
        }

        [Fact]
        public void TheSignatureSettingsAreKeptAcrossAReload()
        {
            new SignatureSettingsService
            {
                CurrentCertificationLevel = CertificationLevel.Full,
                DefaultEncryptionCertificatePath = "encryption.cer",
                DefaultPdfDocumentMode = PdfDocumentMode.ContinuouseSigning,
                IsEncryptionEnabled = true,
                SignatureFormat = SignatureFormat.ISOevolved2014
            };

            Settings.Default.Reload();
            var reloaded = new SignatureSettingsService();

            Assert.Equal(CertificationLevel.Full, reloaded.CurrentCertificationLevel);
            Assert.Equal("encryption.cer", reloaded.DefaultEncryptionCertificatePath);
            Assert.Equal(PdfDocumentMode.ContinuouseSigning, reloaded.DefaultPdfDocumentMode);
            Assert.True(reloaded.IsEncryptionEnabled);
            Assert.Equal(SignatureFormat.ISOevolved2014, reloaded.SignatureFormat);
        }

        [Fact]
        public void CertificationTurnedOffSignsAtLevelNoneAndTurnedOnAgainAtTheDefaultLevel()
        {
            var service = new SignatureSettingsService { CurrentCertificationLevel = CertificationLevel.NoChanges };

            service.IsDocumentCertificationActive = false;
            Assert.Equal(CertificationLevel.None, service.CurrentCertificationLevel);

            service.IsDocumentCertificationActive = true;
            Assert.Equal(CertificationLevel.FormFieldFilling, service.CurrentCertificationLevel);
            Assert.True(service.IsDocumentCertificationActive);
        }
    }
}
