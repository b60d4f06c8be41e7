/*
 * Exercises CertificateService against a certificate folder made for each test and set as
 * Settings.Default.DefaultCertificateDirectory. The tests cover creating, saving, listing, making
 * default and deleting certificates. They also import a password-protected PKCS#12 file through a
 * scripted TestPrompt and check that loading gives up when the prompt is cancelled or the attempts
 * run out. The last test removes store entries whose files are gone. Create keeps making
 * certificates until one keeps its key through a PKCS#12 export and reload.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Helpers;
using Xunit;

namespace SignPro.Tests
{
    public class CertificateServiceTests
    {
        private readonly string _folder;

        public CertificateServiceTests()
        {
            string root = TestEnvironment.Isolate();
            _folder = Path.Combine(root, "certificates-" + Guid.NewGuid().ToString("N"));
            // Saved certificates are expected at this folder joined with the key name plus ".pfx".
            Settings.Default.DefaultCertificateDirectory = _folder;
        }

        /// <summary>
        /// A new certificate whose key Mono's PKCS#12 export keeps. Windows keeps every key, but
        /// Mono writes a key bag that no reader can parse for a key with a private value that
        /// starts with a zero byte, about one new key in twenty.
        /// </summary>
        private static CertificateModel Create(CertificateService service, string keyName)
        {
            // There is no cap on attempts: every pass makes a new key, and the loop ends only when
            // the reloaded export still has its private key.
            while (true)
            {
                CertificateModel created = service.CreateCertificate(keyName, "Alex Example", "Sales", "Example Ltd", "Springfield", "US", "Oregon", CertificateValidity.OneYear);
                // Exports with a throwaway password and loads the result again; a false
                // HasPrivateKey means the key would not survive a save.
                if (new X509Certificate2(created.KeyCertificate.Export(X509ContentType.Pkcs12, "check"), "check").HasPrivateKey)
                    return created;
            }
        }

        [Fact]
        public void ACreatedCertificateIsSavedListedMadeDefaultAndDeleted()
        {
            var service = new CertificateService(new TestPrompt());
            CertificateModel created = Create(service, "My key");

            // "secret" protects the saved file; the test reloads the file with it further down.
            Assert.True(service.SaveCertificate(created, SecureStringHelper.StringToSecureString("secret")));
            CertificateModel listed = service.GetCertificates().Single(c => c.Path == created.Path);
            service.MakeCertificateDefault(listed);

            Assert.Equal(Path.Combine(_folder, "My key.pfx"), created.Path);
            Assert.Equal("My key", listed.Name);
            Assert.Equal(created.Thumbprint, service.GetDefaultCertificate().Thumbprint);
            Assert.Equal("CN=Alex Example, OU=Sales, O=Example Ltd, L=Springfield, S=Oregon, C=US", listed.KeyCertificate.Subject);
            // OneYear validity means expiry one year from today in UTC, compared by date only.
            Assert.Equal(DateTime.UtcNow.AddYears(1).Date, listed.ExpirationDate.ToUniversalTime().Date);
            Assert.True(new X509Certificate2(created.Path, "secret").HasPrivateKey);

            service.DeleteCertificate(listed);

            Assert.DoesNotContain(service.GetCertificates(), c => c.Path == created.Path);
            // Deleting the default certificate also clears the stored default path.
            Assert.Null(service.GetDefaultCertificatePath());
            Assert.False(File.Exists(created.Path));
        }

        [Fact]
        public void AnImportedFileKeepsItsPasswordForTheKey()
        {
            var service = new CertificateService(new TestPrompt());
            string source = Path.Combine(TestEnvironment.Isolate(), Guid.NewGuid().ToString("N") + ".p12");
            File.WriteAllBytes(source, Create(service, "Imported").KeyCertificate.Export(X509ContentType.Pkcs12, "secret"));
            // The scripted answers are "wrong" and then "secret", so loading should ask twice and
            // hand back the accepted password.
            var prompt = new TestPrompt("wrong", "secret");
            service = new CertificateService(prompt);

            X509Certificate2 loaded = service.LoadCertificate(source, out SecureString password);
            // Saved with its source path, the imported certificate keeps the source file's
            // password, as the TryLoadKeyFromFile checks below show.
            Assert.True(service.SaveCertificate(new CertificateModel("Imported", loaded), password, source));
            CertificateModel listed = service.GetCertificates().Single(c => c.Name == "Imported" && c.Path.StartsWith(_folder));

            Assert.Equal(2, prompt.PasswordRequests);
            Assert.False(listed.KeyCertificate.HasPrivateKey);
            // Without a password the key stays unloaded; with the import password it loads into
            // the listed model.
            Assert.False(service.TryLoadKeyFromFile(listed));
            Assert.True(service.TryLoadKeyFromFile(listed, password));
            Assert.True(listed.KeyCertificate.HasPrivateKey);
        }

        [Fact]
        public void LoadingStopsWhenThePromptIsCancelledOrTheAttemptsRunOut()
        {
            var service = new CertificateService(new TestPrompt());
            string source = Path.Combine(TestEnvironment.Isolate(), Guid.NewGuid().ToString("N") + ".pfx");
            File.WriteAllBytes(source, Create(service, "Protected").KeyCertificate.Export(X509ContentType.Pkcs12, "secret"));
            var cancelled = new TestPrompt();
            var wrongEachTime = new TestPrompt("a", "b", "c");

            // The last argument caps the attempts. A cancel stops after one request despite the
            // cap of 3, and three wrong answers under a cap of 2 stop after two requests with a
            // null password.
            Assert.Null(new CertificateService(cancelled).LoadCertificate(source, out _, 3));
            Assert.Null(new CertificateService(wrongEachTime).LoadCertificate(source, out SecureString password, 2));

            Assert.Equal(1, cancelled.PasswordRequests);
            Assert.Equal(2, wrongEachTime.PasswordRequests);
            Assert.Null(password);
        }

        [Fact]
        public void CleaningTheStoreDropsTheCertificatesWhoseFilesAreGone()
        {
            var service = new CertificateService(new TestPrompt());
            CertificateModel kept = Create(service, "Kept");
            CertificateModel removed = Create(service, "Removed");
            service.SaveCertificate(kept);
            service.SaveCertificate(removed);
            service.MakeCertificateDefault(removed);
            // Removes the file behind the default certificate.
            File.Delete(removed.Path);

            // CleanFileSystemStore returns the paths it dropped, and the default certificate is
            // cleared along with them.
            Assert.Equal(new[] { removed.Path }, service.CleanFileSystemStore());
            Assert.Contains(service.GetCertificates(), c => c.Path == kept.Path);
            Assert.DoesNotContain(service.GetCertificates(), c => c.Path == removed.Path);
            Assert.Null(service.GetDefaultCertificate());
        }
    }
}
