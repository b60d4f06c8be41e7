using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services.Helpers;
using LiteDB;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// The signing certificates the program keeps: PKCS#12 files in the file-system store (the
    /// folder Settings.DefaultCertificateDirectory names) and certificates of the user's Windows
    /// store. The program's database lists them, with their public part and which one is the
    /// default; the keys are loaded from their file or store when a signature needs them. It is
    /// also the file-system store its callers are handed.
    /// </summary>
    public class CertificateService : ICertificateService, IFileSystemStoreService
    {
        private const string CollectionName = "certificates";
        private const X509KeyStorageFlags KeyStorageFlags = X509KeyStorageFlags.Exportable;

        private readonly IUserPrompt _prompt;

        public CertificateService() : this(new PopupUserPrompt())
        {
        }

        internal CertificateService(IUserPrompt prompt)
        {
            _prompt = prompt;
        }

        private static string StoreFolder => Environment.ExpandEnvironmentVariables(Settings.Default.DefaultCertificateDirectory);

        public IEnumerable<CertificateModel> GetCertificates()
        {
            return Use(certificates => certificates.FindAll().Select(ToModel).ToList());
        }

        public CertificateModel GetDefaultCertificate()
        {
            StoredCertificate stored = Use(certificates => certificates.FindAll().FirstOrDefault(c => c.IsDefault));
            return stored == null ? null : ToModel(stored);
        }

        public string GetDefaultCertificatePath() => GetDefaultCertificate()?.Path;

        public void MakeCertificateDefault(CertificateModel certificate)
        {
            Use(certificates =>
            {
                foreach (StoredCertificate stored in certificates.FindAll().ToList())
                {
                    stored.IsDefault = stored.Path == certificate.Path;
                    certificates.Update(stored);
                }

                return true;
            });
        }

        /// <summary>
        /// Its file in the file-system store is deleted with it.
        /// </summary>
        public void DeleteCertificate(CertificateModel certificate)
        {
            string path = certificate.Path;
            Use(certificates => certificates.DeleteMany(c => c.Path == path));
            if (!certificate.IsFromWindowsStore && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A certificate that isn't from the Windows store gets a file in the file-system store: a
        /// copy of its source file (sourcePath, else the file it was loaded from), else its PKCS#12
        /// export, protected by the password. Its Path is then that file.
        /// </summary>
        public bool SaveCertificate(CertificateModel certificate, SecureString password = null, string sourcePath = null)
        {
            try
            {
                if (!certificate.IsFromWindowsStore)
                {
                    string path = NewStorePath(certificate.Name);
                    sourcePath = sourcePath ?? (File.Exists(certificate.Path) ? certificate.Path : null);
                    if (sourcePath != null)
                    {
                        File.Copy(sourcePath, path);
                    }
                    else
                    {
                        File.WriteAllBytes(path, certificate.KeyCertificate.Export(X509ContentType.Pkcs12, ToPlainPassword(password)));
                    }

                    certificate.Path = path;
                    certificate.Password = password;
                }

                Use(certificates => certificates.Insert(new StoredCertificate
                {
                    Name = certificate.Name,
                    Path = certificate.Path,
                    IsFromWindowsStore = certificate.IsFromWindowsStore,
                    Certificate = certificate.KeyCertificate.RawData
                }));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A self-signed RSA certificate for signing, named by its key name, for the person and
        /// organisation given (empty fields are left out of its subject).
        /// </summary>
        public CertificateModel CreateCertificate(string keyName, string fullName, string department, string organization,
            string location, string country, string stateProvince, CertificateValidity validity)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

            // The usual order: the widest first.
            var subjectFields = new List<(DerObjectIdentifier, string)>
            {
                (X509Name.C, country),
                (X509Name.ST, stateProvince),
                (X509Name.L, location),
                (X509Name.O, organization),
                (X509Name.OU, department),
                (X509Name.CN, fullName)
            }.Where(field => !string.IsNullOrWhiteSpace(field.Item2)).ToList();
            var subject = new X509Name(subjectFields.Select(field => field.Item1).ToList(), subjectFields.Select(field => field.Item2).ToList());

            DateTime notBefore = DateTime.UtcNow;
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetIssuerDN(subject);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(notBefore);
            generator.SetNotAfter(GetExpiryDate(notBefore, validity));
            generator.SetPublicKey(keys.Public);
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

            Pkcs12Store pkcs12 = new Pkcs12StoreBuilder().Build();
            pkcs12.SetKeyEntry(keyName, new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = new MemoryStream())
            {
                pkcs12.Save(stream, new char[0], random);
                // The key is kept by the system too, so that it stays with a copy imported into
                // the Windows store.
                var keyCertificate = new X509Certificate2(stream.ToArray(), string.Empty, KeyStorageFlags | X509KeyStorageFlags.PersistKeySet);
                return new CertificateModel(keyName, keyCertificate);
            }
        }

        public void ImportCertificateToWindowsStore(CertificateModel certificate)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate.KeyCertificate);
            }
        }

        /// <summary>
        /// Opens a PKCS#12 file, with no password first, then asking for one up to maxAttempts
        /// times.
        /// </summary>
        public X509Certificate2 LoadCertificate(string path, out SecureString password, int maxAttempts = 5)
        {
            byte[] data = File.ReadAllBytes(path);
            password = null;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new X509Certificate2(data, ToPlainPassword(password), KeyStorageFlags);
                }
                catch (CryptographicException)
                {
                    password = attempt < maxAttempts ? _prompt.AskPassword(Resources.ImportCertificatePasswordPromptTitle) : null;
                    if (password == null)
                    {
                        return null;
                    }
                }
            }
        }

        public bool TryLoadCertificateFromPath(string path, string name, SecureString password, out CertificateModel certificate)
        {
            certificate = null;
            try
            {
                var keyCertificate = new X509Certificate2(File.ReadAllBytes(path), ToPlainPassword(password), KeyStorageFlags);
                certificate = new CertificateModel(name, keyCertificate)
                {
                    Path = path,
                    Password = password
                };
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// False when the password doesn't open the certificate's file.
        /// </summary>
        public bool TryLoadKeyFromFile(CertificateModel certificate, SecureString password = null)
        {
            try
            {
                certificate.KeyCertificate = new X509Certificate2(File.ReadAllBytes(certificate.Path), ToPlainPassword(password), KeyStorageFlags);
                certificate.Password = password;
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// The store's copy of the certificate carries the key.
        /// </summary>
        public void LoadKeyFromWindowsStore(CertificateModel certificate)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
                if (found.Count > 0)
                {
                    certificate.KeyCertificate = found[0];
                }
            }
        }

        public IEnumerable<string> CleanFileSystemStore()
        {
            return Use(certificates =>
            {
                List<StoredCertificate> missing = certificates.FindAll()
                    .Where(c => !c.IsFromWindowsStore && !File.Exists(c.Path))
                    .ToList();
                foreach (StoredCertificate stored in missing)
                {
                    certificates.Delete(stored.Id);
                }

                return missing.Select(c => c.Path).ToList();
            });
        }

        private static T Use<T>(Func<ILiteCollection<StoredCertificate>, T> action)
        {
            return SignProDatabase.Use(database => action(database.GetCollection<StoredCertificate>(CollectionName)));
        }

        private static CertificateModel ToModel(StoredCertificate stored)
        {
            return new CertificateModel(stored.Name, new X509Certificate2(stored.Certificate))
            {
                Path = stored.Path,
                IsFromWindowsStore = stored.IsFromWindowsStore
            };
        }

        /// <summary>
        /// A PKCS#12 file without a password is protected by the empty one.
        /// </summary>
        private static string ToPlainPassword(SecureString password) => SecureStringHelper.SecureStringToString(password) ?? string.Empty;

        private static DateTime GetExpiryDate(DateTime from, CertificateValidity validity)
        {
            switch (validity)
            {
                case CertificateValidity.OneWeek: return from.AddDays(7);
                case CertificateValidity.OneMonth: return from.AddMonths(1);
                case CertificateValidity.ThreeMonths: return from.AddMonths(3);
                case CertificateValidity.SixMonths: return from.AddMonths(6);
                case CertificateValidity.OneYear: return from.AddYears(1);
                case CertificateValidity.TwoYears: return from.AddYears(2);
                case CertificateValidity.FiveYears: return from.AddYears(5);
                default: return from.AddYears(10);
            }
        }

        /// <summary>
        /// A new file in the file-system store named after the certificate, numbered when the name
        /// is taken.
        /// </summary>
        private static string NewStorePath(string name)
        {
            string folder = Directory.CreateDirectory(StoreFolder).FullName;
            char[] invalid = Path.GetInvalidFileNameChars();
            string safeName = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            string path = Path.Combine(folder, safeName + ".pfx");
            for (int number = 2; File.Exists(path); number++)
            {
                path = Path.Combine(folder, $"{safeName} ({number}).pfx");
            }

            return path;
        }

        /// <summary>
        /// A certificate as the database keeps it.
        /// </summary>
        internal sealed class StoredCertificate
        {
            public int Id { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// The file in the file-system store, or the serial number of a Windows store one.
            /// </summary>
            public string Path { get; set; }

            public bool IsFromWindowsStore { get; set; }

            /// <summary>
            /// The certificate without its key (DER).
            /// </summary>
            public byte[] Certificate { get; set; }

            public bool IsDefault { get; set; }
        }
    }
}
