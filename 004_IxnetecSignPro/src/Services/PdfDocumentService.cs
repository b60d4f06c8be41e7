/*
 * Opens PDFs on a worker thread and saves them back, showing errors and asking for passwords
 * through an IUserPrompt. LoadFile reads the file's bytes once and retries Open with each new
 * password until it succeeds, the prompt is cancelled or the attempt limit is reached. Open opens
 * the same bytes twice: once as the PdfDocument that is kept, and once in the signing engine,
 * which only decides whether the document is signed. TrySave then uses that flag to choose the
 * save mode.
 */
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using IxnetecPDFSDK;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services.Helpers;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Exceptions;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// Opens PDF files, asking for the password while it doesn't open them, and saves them: a
    /// signed document incrementally, so that its signatures stay valid.
    /// </summary>
    public class PdfDocumentService : IPdfDocumentService
    {
        /// <summary>
        /// Shows the error messages and asks for passwords; the public constructor supplies popups.
        /// </summary>
        private readonly IUserPrompt _prompt;

        public PdfDocumentService() : this(new PopupUserPrompt())
        {
        }

        internal PdfDocumentService(IUserPrompt prompt)
        {
            _prompt = prompt;
        }

        public Task<PdfDocumentModel> Load(string path, int maxAttempts) => Load(path, null, maxAttempts);

        /// <summary>
        /// Tries the password given first, then asks for one up to maxRetries times.
        /// </summary>
        public Task<PdfDocumentModel> Load(string path, SecureString password, int maxRetries)
        {
            // LoadFile runs on the thread pool, so the prompt is called from outside the caller's
            // thread.
            return Task.Run(() => LoadFile(path, password, maxRetries));
        }

        public async Task<(PdfDocumentModel document, bool deleted)> LoadOrDeleteMissing(string path, int maxAttempts)
        {
            // A missing file gives (null, true) after a message, while a file that exists but
            // can't be opened gives (null, false).
            if (!File.Exists(path))
            {
                _prompt.ShowMessage(Resources.FileNotFoundMessageTitle, Resources.FileNotFoundMessage);
                return (null, true);
            }

            return (await Load(path, maxAttempts), false);
        }

        public bool TrySave(PdfDocumentModel document, string path)
        {
            try
            {
                // An incremental save appends the changes after the original bytes, so the signed
                // byte ranges stay unchanged; an unsigned document is written out whole.
                document.Document.Save(path, document.IsSigned ? SaveFlags.Incremental : SaveFlags.NoIncremental);
                return true;
            }
            catch (Exception)
            {
                _prompt.ShowMessage(Resources.SaveFileFailedTitle, string.Format(Resources.SaveFileFailedMessageFormat, GetFileName(path)));
                return false;
            }
        }

        public string GetFileName(string path) => Path.GetFileName(path);

        private PdfDocumentModel LoadFile(string path, SecureString password, int maxAttempts)
        {
            try
            {
                // Read once, so that every password attempt reuses the same bytes.
                byte[] data = File.ReadAllBytes(path);
                // Attempt 0 uses the password given. With maxAttempts 2, the given password and
                // two prompted ones are tried, and the third failure returns null because attempt
                // equals 2. With 0, nothing is prompted. A negative limit never matches, so the
                // prompt repeats until it is cancelled.
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        return Open(data, password);
                    }
                    catch (InvalidPasswordException)
                    {
                        if (attempt == maxAttempts)
                        {
                            return null;
                        }

                        // A null result means the user gave up the prompt.
                        password = _prompt.AskPassword(Resources.DocumentPasswordPromptMessage);
                        if (password == null)
                        {
                            return null;
                        }
                    }
                }
            }
            catch (BadFormatException)
            {
                // Reached for file-reading errors and for any non-password failure in Open; the
                // method then returns null.
                _prompt.ShowMessage(Resources.ErrorOpeningFileTitle, Resources.BadFormatCorruptedFile);
            }
            catch (Exception ex)
            {
                _prompt.ShowMessage(Resources.ErrorOpeningFileTitle, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Whether the document is signed is read by the signing engine.
        /// </summary>
        private static PdfDocumentModel Open(byte[] data, SecureString password)
        {
            // Both libraries take the password as a plain string, so it is converted on each
            // attempt.
            string plainPassword = SecureStringHelper.SecureStringToString(password);
            PdfDocument document = PdfDocument.Load(data, new PdfForms(), plainPassword);
            var engine = new PDFEngine();
            // A read-only stream over the same bytes, so the engine sees exactly what PdfDocument
            // opened.
            engine.LoadDocument(new MemoryStream(data, false), plainPassword);
            bool isSigned = engine.isSigned();
            engine.closeDocument();
            // The original SecureString is kept with the document, not the plain copy.
            return new PdfDocumentModel(document, password, isSigned);
        }
    }
}
