using System.Security;

namespace Ixnetec.SignPro.Services.Printing
{
    /// <summary>
    /// Prints a given document, and handles errors.
    /// </summary>
    internal interface IPrintService<in T>
    {
        /// <summary>
        /// Raw print of the affected document.
        /// </summary>
        /// <param name="documentPassword">The document password. Pass null if no password is present.</param>
        void PrintDocument(T document, string documentName, SecureString documentPassword);
    }
}
