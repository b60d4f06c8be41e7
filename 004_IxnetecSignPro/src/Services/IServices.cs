using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// Opens and saves PDF documents, prompting for a password where one is needed.
    /// </summary>
    public interface IPdfDocumentService
    {
        /// <summary>
        /// Null when the document can't be opened or the password prompt is given up.
        /// </summary>
        Task<PdfDocumentModel> Load(string path, int maxAttempts);

        Task<PdfDocumentModel> Load(string path, SecureString password, int maxRetries);

        /// <summary>
        /// The document, or null; deleted is true when the file no longer exists.
        /// </summary>
        Task<(PdfDocumentModel document, bool deleted)> LoadOrDeleteMissing(string path, int maxAttempts);

        bool TrySave(PdfDocumentModel document, string path);

        string GetFileName(string path);
    }

    /// <summary>
    /// The documents of the library, per category.
    /// </summary>
    public interface ILibraryItemService
    {
        IEnumerable<LibraryItemModel> GetLibraryItemsForCategory(LibraryCategory category);

        bool TryDelete(string path);
    }

    /// <summary>
    /// The signing certificates: those kept by the program and those of the Windows store.
    /// </summary>
    public interface ICertificateService
    {
        IEnumerable<CertificateModel> GetCertificates();

        CertificateModel GetDefaultCertificate();

        string GetDefaultCertificatePath();

        void MakeCertificateDefault(CertificateModel certificate);

        void DeleteCertificate(CertificateModel certificate);

        bool SaveCertificate(CertificateModel certificate, SecureString password = null, string sourcePath = null);

        CertificateModel CreateCertificate(string keyName, string fullName, string department, string organization,
            string location, string country, string stateProvince, CertificateValidity validity);

        void ImportCertificateToWindowsStore(CertificateModel certificate);

        /// <summary>
        /// Null when the password prompt is given up.
        /// </summary>
        X509Certificate2 LoadCertificate(string path, out SecureString password, int maxAttempts = 5);

        bool TryLoadCertificateFromPath(string path, string name, SecureString password, out CertificateModel certificate);

        bool TryLoadKeyFromFile(CertificateModel certificate, SecureString password = null);

        void LoadKeyFromWindowsStore(CertificateModel certificate);

        /// <summary>
        /// Removes the stored certificates whose files are gone and returns their paths.
        /// </summary>
        IEnumerable<string> CleanFileSystemStore();
    }

    /// <summary>
    /// The signing options the settings hold.
    /// </summary>
    public interface ISignatureSettingsService
    {
        CertificationLevel CurrentCertificationLevel { get; set; }

        string DefaultEncryptionCertificatePath { get; set; }

        PdfDocumentMode DefaultPdfDocumentMode { get; set; }

        bool IsDocumentCertificationActive { get; set; }

        bool IsEncryptionEnabled { get; set; }

        SignatureFormat SignatureFormat { get; set; }
    }

    /// <summary>
    /// Opens a new message in the system's mail program; throws NoMailClientException when there
    /// is none.
    /// </summary>
    public interface IMailClientService
    {
        void Attach(string path);

        void CreateMail(string subject, string body);
    }

    /// <summary>
    /// The folder where the program keeps its certificate files.
    /// </summary>
    public interface IFileSystemStoreService
    {
    }
}
