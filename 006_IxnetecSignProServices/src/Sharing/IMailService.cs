namespace Ixnetec.SignPro.Services.Sharing
{
    /// <summary>
    /// Can send emails containing PDF documents.
    /// </summary>
    internal interface IMailService<in T>
    {
        /// <summary>
        /// Sends a <typeparamref name="T"/> object by email.
        /// </summary>
        /// <param name="document">The PDF handling type object.</param>
        /// <param name="documentName">The subject of the email.</param>
        void SendEmail(T document, string documentName);
    }
}
