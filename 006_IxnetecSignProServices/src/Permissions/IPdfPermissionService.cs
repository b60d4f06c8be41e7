using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Services.Permissions
{
    /// <summary>
    /// Can test a PDF document type for certain access rights.
    /// </summary>
    public interface IPdfPermissionService<in T>
    {
        /// <summary>
        /// Returns true if the service queried the document. False otherwise.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Returns true if the PDF can be signed, false otherwise.
        /// </summary>
        bool HasSignPermission { get; }

        /// <summary>
        /// Returns true if the PDF can be annotated, false otherwise.
        /// </summary>
        bool HasAnnotatePermission { get; }

        /// <summary>
        /// Returns true if the PDF can be filled, false otherwise.
        /// </summary>
        bool HasFormFillPermission { get; }

        /// <summary>
        /// Returns true if the PDF can be printed, false otherwise.
        /// </summary>
        bool HasPrintPermission { get; }

        /// <summary>
        /// Returns true if the PDF can be printed in high quality, false otherwise.
        /// </summary>
        bool HasPrintHqPermission { get; }

        /// <summary>
        /// Certification level.
        /// </summary>
        CertificationLevel DocMdpCertificationLevel { get; }

        /// <summary>
        /// Gets the PDF user permissions.
        /// </summary>
        void Initialize(T pdf);
    }
}
