/*
 * Exercises PdfDocumentService against one-page PDFs made with PdfSharp. The tests cover loading
 * with a given password or through the prompt, ending prompts after the allowed attempts or a
 * cancel, saving signed and unsigned documents, and handling missing, damaged and unwritable
 * files. Each TestPrompt is built with the passwords it is expected to give in turn, none meaning
 * a cancel. The asserts read its PasswordRequests count and the Messages it was shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Helpers;
using Xunit;
using PS = PdfSharp.Pdf;

namespace SignPro.Tests
{
    public class PdfDocumentServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh folder and WritePdf
        /// names can repeat across tests.
        /// </summary>
        private readonly string _folder;

        public PdfDocumentServiceTests()
        {
            _folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Isolate(), "documents-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>A one-page PDF; with a user password when one is given, and a signed signature field when asked.</summary>
        private string WritePdf(string name, string userPassword = null, bool signed = false)
        {
            var document = new PS.PdfDocument();
            document.AddPage();
            if (userPassword != null)
            {
                // With a user password set, the saved file needs that password to open; the owner
                // password is set beside it.
                document.SecuritySettings.UserPassword = userPassword;
                document.SecuritySettings.OwnerPassword = "owner";
            }

            if (signed)
            {
                // The signature field is built by hand: a /Sig value dictionary with a
                // one-character /Contents, a /FT /Sig field named Signature1 that points to it,
                // and an AcroForm listing the field.
                var signature = new PS.PdfDictionary(document);
                signature.Elements["/Type"] = new PS.PdfName("/Sig");
                signature.Elements["/Contents"] = new PS.PdfString("0");
                var field = new PS.PdfDictionary(document);
                field.Elements["/FT"] = new PS.PdfName("/Sig");
                field.Elements["/T"] = new PS.PdfString("Signature1");
                field.Elements["/V"] = signature;
                // The field must be an indirect object before field.Reference can be put in the
                // /Fields array.
                document.Internals.AddObject(field);
                var acroForm = new PS.PdfDictionary(document);
                acroForm.Elements["/Fields"] = new PS.PdfArray(document, field.Reference);
                document.Internals.Catalog.Elements["/AcroForm"] = acroForm;
            }

            string path = Path.Combine(_folder, name);
            document.Save(path);
            return path;
        }

        [Fact]
        public async Task AProtectedDocumentOpensWithTheRightPasswordOnly()
        {
            string path = WritePdf("protected.pdf", "user");
            var prompt = new TestPrompt("wrong", "user");
            var service = new PdfDocumentService(prompt);

            // The right password given up front means no prompt, so PasswordRequests stays 0.
            PdfDocumentModel withPassword = await service.Load(path, SecureStringHelper.StringToSecureString("user"), maxRetries: 5);
            Assert.Equal(0, prompt.PasswordRequests);
            Assert.Equal(1, withPassword.Document.Pages.Count);
            Assert.False(withPassword.IsSigned);

            // Without a password, the prompt's first answer, wrong, fails and the second, user,
            // opens the file: two requests, and the password that worked is kept on the model.
            PdfDocumentModel asked = await service.Load(path, maxAttempts: 5);
            Assert.Equal(2, prompt.PasswordRequests);
            Assert.Equal("user", SecureStringHelper.SecureStringToString(asked.DocumentPassword));
        }

        [Fact]
        public async Task PasswordPromptsEndAfterTheGivenAttemptsOrACancel()
        {
            string path = WritePdf("protected.pdf", "user");
            var wrongEachTime = new TestPrompt("wrong", "wrong", "wrong");
            var cancelled = new TestPrompt();

            // Three wrong answers are ready but only two attempts are allowed, so two requests;
            // the empty prompt cancels at its first request.
            Assert.Null(await new PdfDocumentService(wrongEachTime).Load(path, maxAttempts: 2));
            Assert.Null(await new PdfDocumentService(cancelled).Load(path, maxAttempts: 2));

            Assert.Equal(2, wrongEachTime.PasswordRequests);
            Assert.Equal(1, cancelled.PasswordRequests);
        }

        [Fact]
        public async Task ASignedDocumentIsSavedAfterItsOriginalBytesAndAnUnsignedOneWhole()
        {
            string signedPath = WritePdf("signed.pdf", signed: true);
            string unsignedPath = WritePdf("unsigned.pdf");
            string signedCopy = Path.Combine(_folder, "signed-copy.pdf");
            string unsignedCopy = Path.Combine(_folder, "unsigned-copy.pdf");
            var service = new PdfDocumentService(new TestPrompt());
            PdfDocumentModel signed = await service.Load(signedPath, maxAttempts: 5);
            PdfDocumentModel unsigned = await service.Load(unsignedPath, maxAttempts: 5);

            Assert.True(signed.IsSigned);
            Assert.True(service.TrySave(signed, signedCopy));
            Assert.True(service.TrySave(unsigned, unsignedCopy));

            // The signed copy must begin with every byte of the original, its changes written
            // after them; the unsigned copy is written anew, so its first bytes differ.
            Assert.True(StartsWith(File.ReadAllBytes(signedCopy), File.ReadAllBytes(signedPath)));
            Assert.False(StartsWith(File.ReadAllBytes(unsignedCopy), File.ReadAllBytes(unsignedPath)));
            Assert.True((await service.Load(signedCopy, maxAttempts: 5)).IsSigned);
        }

        /// <summary>
        /// True when bytes begins with all of start; when bytes is shorter, Take yields fewer items
        /// than start has and the comparison fails.
        /// </summary>
        private static bool StartsWith(byte[] bytes, byte[] start) => bytes.Take(start.Length).SequenceEqual(start);

        [Fact]
        public async Task AMissingFileIsToBeDeletedAndADamagedOneIsRefused()
        {
            string damaged = Path.Combine(_folder, "damaged.pdf");
            File.WriteAllText(damaged, "not a PDF");
            var prompt = new TestPrompt();
            var service = new PdfDocumentService(prompt);

            (PdfDocumentModel document, bool deleted) missing = await service.LoadOrDeleteMissing(Path.Combine(_folder, "gone.pdf"), 5);
            (PdfDocumentModel document, bool deleted) refused = await service.LoadOrDeleteMissing(damaged, 5);

            // The missing file is reported and flagged to be deleted; the damaged one is reported
            // but kept, and the two messages come in that order.
            Assert.Equal((null, true), missing);
            Assert.Equal((null, false), refused);
            Assert.Equal(new[] { Resources.FileNotFoundMessage, Resources.BadFormatCorruptedFile }, prompt.Messages);
        }

        [Fact]
        public async Task AFailedSaveIsReported()
        {
            var prompt = new TestPrompt();
            var service = new PdfDocumentService(prompt);
            PdfDocumentModel document = await service.Load(WritePdf("plain.pdf"), maxAttempts: 5);

            // The folder itself is the target, which cannot be written as a file, so TrySave must
            // return false and show one message.
            Assert.False(service.TrySave(document, _folder));
            Assert.Single(prompt.Messages);
        }
    }
}
