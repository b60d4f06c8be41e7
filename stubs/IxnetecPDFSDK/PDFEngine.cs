// Stands in for the maker's signing engine (IxnetecPDFSDK.PDFEngine): loads (and repairs) a document
// through the PDF stand-in's documents over PDFsharp, reads its pages, widgets, permissions and
// signatures, and signs it, appending each signature as an incremental update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using PatagamesDocument = Patagames.Pdf.Net.PdfDocument;
using PS = PdfSharp.Pdf;

namespace IxnetecPDFSDK
{
    public class PDFEngine : IDisposable
    {
        private byte[] _bytes;
        private byte[] _repaired;
        private string _password;
        private PatagamesDocument _document;
        private int _pageIndex = -1;

        /// <summary>Loads the document from the whole stream, read from its start.</summary>
        public void LoadDocument(Stream stream, string password)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (stream.CanSeek)
                stream.Position = 0;
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] data = buffer.ToArray();
            _password = string.IsNullOrEmpty(password) ? null : password;
            _repaired = null;
            _pageIndex = -1;
            try
            {
                Open(data);
            }
            catch (BadFormatException)
            {
                // A file whose cross-reference can't be read is opened through one rebuilt from
                // its objects; when that fails too, the first error stands.
                byte[] rebuilt = CrossReference.Rebuild(data);
                if (rebuilt == null || !TryOpen(rebuilt))
                    throw;
                _repaired = rebuilt;
            }
        }

        /// <summary>
        /// The bytes of the repaired file when the loaded one could only be read through a rebuilt
        /// cross-reference; else an empty array, and the caller keeps its own bytes.
        /// </summary>
        public byte[] repairDocument()
        {
            Loaded();
            return _repaired == null ? new byte[0] : (byte[])_repaired.Clone();
        }

        /// <summary>True when a signature field holds a signature value.</summary>
        public bool isSigned() => Fields().Any(f => FieldType(f) == "Sig" && SignatureValue(f) != null);

        public byte[] saveDocument() => (byte[])Loaded().Clone();

        public void closeDocument()
        {
            _document?.Dispose();
            _document = null;
            _bytes = null;
            _repaired = null;
            _pageIndex = -1;
        }

        public int getPageCount() => Document.Pages.Count;

        /// <summary>Opens a page by its 1-based number.</summary>
        public void openPage(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > getPageCount())
                throw new ArgumentOutOfRangeException(nameof(pageNumber));
            _pageIndex = pageNumber - 1;
        }

        public void closePage() => _pageIndex = -1;

        /// <summary>The annotations of the open page; widgets come as form fields or signatures.</summary>
        public Annotation[] getAnnotations()
        {
            if (_pageIndex < 0)
                throw new InvalidOperationException("No page is open.");
            var annotations = new List<Annotation>();
            if (Resolve(Document.Pages.GetPageDictionary(_pageIndex).Elements["/Annots"]) is PS.PdfArray annots)
            {
                foreach (PS.PdfItem item in annots.Elements)
                {
                    if (!(Resolve(item) is PS.PdfDictionary annot))
                        continue;
                    if (NameOf(annot.Elements["/Subtype"]) != "Widget")
                        annotations.Add(new Annotation(annot, AnnotationType.ANNOT_UNKNOWN));
                    else if (FieldType(annot) == "Sig")
                        annotations.Add(new Signature(annot, this));
                    else
                        annotations.Add(new FormField(annot, FormType.UNKNOWN));
                }
            }
            return annotations.ToArray();
        }

        /// <summary>
        /// A field name not yet used in the document: prefix itself when free and a number is not
        /// asked for, else prefix followed by the first free number from 1.
        /// </summary>
        public string getUniqueFormName(string prefix, bool appendNumber)
        {
            var names = new HashSet<string>(Fields().Select(FullName));
            if (!appendNumber && !names.Contains(prefix))
                return prefix;
            for (int i = 1; ; i++)
            {
                if (!names.Contains(prefix + i))
                    return prefix + i;
            }
        }

        /// <summary>The hash of the loaded document's bytes, and their length.</summary>
        public DocumentHash getDocumentHash(HashType hashType)
        {
            byte[] bytes = Loaded();
            using (HashAlgorithm algorithm = SHA512.Create())
            {
                return new DocumentHash(algorithm.ComputeHash(bytes), bytes.LongLength);
            }
        }

        /// <summary>The P entry of the encryption dictionary; an unencrypted document permits all (-1).</summary>
        public DocumentInfo getDocumentInfo()
        {
            int permissions = -1;
            if (Resolve(Document.Trailer.Elements["/Encrypt"]) is PS.PdfDictionary encrypt && NumberOf(encrypt.Elements["/P"]) is double p)
                permissions = unchecked((int)(long)p);
            return new DocumentInfo { permissions = new Permissions(permissions) };
        }

        /// <summary>
        /// Signs the field signatureData.fieldName (made on the open page at left, bottom, right,
        /// top when the document has no such field) with the key of the PFX certificate, or through
        /// signatureData.signExternal when no certificate is given, and appends the signature as an
        /// incremental update; with signatureData.encrypt the document is encrypted first.
        /// </summary>
        public void signDocument(SignatureData signatureData, byte[] pfxCertificate, string certificatePassword, float left, float bottom, float right, float top)
        {
            if (signatureData == null)
                throw new ArgumentNullException(nameof(signatureData));
            Loaded();
            if (_pageIndex < 0)
                throw new InvalidOperationException("No page is open.");
            CmsSignature signer = signatureData.signExternal != null && pfxCertificate == null
                ? CmsSignature.External(signatureData.signExternal)
                : CmsSignature.FromPfx(pfxCertificate, certificatePassword);

            if (signatureData.encrypt && !(Resolve(Document.Trailer.Elements["/Encrypt"]) is PS.PdfDictionary))
            {
                if (isSigned())
                    throw new InvalidOperationException("A signed document can't be encrypted: encrypting writes it anew, which breaks its signatures.");
                string password = string.IsNullOrEmpty(signatureData.ownerPassword) ? signatureData.userPassword : signatureData.ownerPassword;
                byte[] encrypted = SignatureWriter.Encrypt(_bytes, _password, signatureData);
                _password = string.IsNullOrEmpty(password) ? null : password;
                Open(encrypted);
            }

            byte[] signed = new SignatureWriter(Document, _pageIndex, isSigned()).Sign(signatureData, signer, left, bottom, right, top);
            Open(signed);
        }

        public void Dispose() => closeDocument();

        internal byte[] Bytes => Loaded();

        private PatagamesDocument Document => _document ?? throw new InvalidOperationException("No document is loaded.");

        private byte[] Loaded() => _bytes ?? throw new InvalidOperationException("No document is loaded.");

        private void Open(byte[] data)
        {
            PatagamesDocument document = PatagamesDocument.Load(data, null, _password);
            _document?.Dispose();
            _document = document;
            _bytes = data;
        }

        private bool TryOpen(byte[] data)
        {
            try
            {
                Open(data);
                return true;
            }
            catch (BadFormatException)
            {
                return false;
            }
        }

        /// <summary>Every terminal field of the AcroForm, as the PDF stand-in's forms read them.</summary>
        private IEnumerable<PS.PdfDictionary> Fields() => Fields(Document);

        internal static List<PS.PdfDictionary> Fields(PatagamesDocument document) =>
            new PdfInteractiveForms(document, null).Fields.Select(f => f.Dictionary.Dictionary).ToList();

        internal static string FullName(PS.PdfDictionary field)
        {
            var parts = new List<string>();
            for (var node = field; node != null && parts.Count < 64; node = Resolve(node.Elements["/Parent"]) as PS.PdfDictionary)
            {
                if (node.Elements["/T"] != null)
                    parts.Insert(0, TextOf(node.Elements["/T"]));
            }
            return string.Join(".", parts);
        }

        /// <summary>The FT entry of a field or widget, inherited from its parents.</summary>
        internal static string FieldType(PS.PdfDictionary field) => NameOf(Inherited(field, "/FT"));

        /// <summary>The signature dictionary (V) of a signature field, when it holds Contents.</summary>
        internal static PS.PdfDictionary SignatureValue(PS.PdfDictionary field) =>
            Inherited(field, "/V") is PS.PdfDictionary v && v.Elements.ContainsKey("/Contents") ? v : null;

        internal static PS.PdfItem Inherited(PS.PdfDictionary dictionary, string key) => PdfPage.Inherited(dictionary, key);

        internal static PS.PdfItem Resolve(PS.PdfItem item) => PdfTypeBase.Resolve(item);

        internal static string NameOf(PS.PdfItem item) => (Resolve(item) as PS.PdfName)?.Value.TrimStart('/');

        internal static string TextOf(PS.PdfItem item) => PdfTypeBase.TextOf(item);

        internal static double? NumberOf(PS.PdfItem item) => PdfTypeBase.NumberOf(item);
    }
}
