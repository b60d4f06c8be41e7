// Stands in for the maker's signing engine (IxnetecPDFSDK.PDFEngine): loads a document through
// PDFsharp and reads its pages, widgets, permissions and signatures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using PdfSharp.Pdf.IO;
using PS = PdfSharp.Pdf;
using PSA = PdfSharp.Pdf.Advanced;

namespace IxnetecPDFSDK
{
    public class PDFEngine : IDisposable
    {
        private static readonly PropertyInfo TrailerProperty =
            typeof(PS.PdfDocument).GetProperty("Trailer", BindingFlags.Instance | BindingFlags.NonPublic);

        private byte[] _bytes;
        private PS.PdfDocument _document;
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
            _bytes = buffer.ToArray();
            _document = PdfReader.Open(new MemoryStream(_bytes, false), string.IsNullOrEmpty(password) ? null : password, PdfDocumentOpenMode.Import);
            _pageIndex = -1;
        }

        /// <summary>
        /// Returns the bytes of a rebuilt file when the loaded one needed repair; a file PDFsharp
        /// reads needs none, so this returns an empty array and the caller keeps its own bytes.
        /// </summary>
        public byte[] repairDocument()
        {
            Loaded();
            return new byte[0];
        }

        /// <summary>True when a signature field holds a signature value.</summary>
        public bool isSigned() => Fields().Any(f => FieldType(f) == "Sig" && SignatureValue(f) != null);

        public byte[] saveDocument() => (byte[])Loaded().Clone();

        public void closeDocument()
        {
            _document = null;
            _bytes = null;
            _pageIndex = -1;
        }

        public int getPageCount() => Document.PageCount;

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
            if (Resolve(Document.Pages[_pageIndex].Elements["/Annots"]) is PS.PdfArray annots)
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
            using (HashAlgorithm algorithm = hashType == HashType.SHA1 ? (HashAlgorithm)SHA1.Create()
                : hashType == HashType.SHA256 ? SHA256.Create() : SHA512.Create())
            {
                return new DocumentHash(algorithm.ComputeHash(bytes), bytes.LongLength);
            }
        }

        /// <summary>The P entry of the encryption dictionary; an unencrypted document permits all (-1).</summary>
        public DocumentInfo getDocumentInfo()
        {
            var trailer = (PS.PdfDictionary)TrailerProperty.GetValue(Document);
            int permissions = -1;
            if (Resolve(trailer.Elements["/Encrypt"]) is PS.PdfDictionary encrypt && NumberOf(encrypt.Elements["/P"]) is double p)
                permissions = unchecked((int)(long)p);
            return new DocumentInfo { permissions = new Permissions(permissions) };
        }

        /// <summary>Signing with a certificate is not part of this stand-in yet.</summary>
        public void signDocument(SignatureData signatureData, byte[] pfxCertificate, string certificatePassword, float left, float bottom, float right, float top)
        {
            throw new NotSupportedException("This stand-in of the signing engine does not sign documents.");
        }

        public void Dispose() => closeDocument();

        internal byte[] Bytes => Loaded();

        private PS.PdfDocument Document => _document ?? throw new InvalidOperationException("No document is loaded.");

        private byte[] Loaded() => _bytes ?? throw new InvalidOperationException("No document is loaded.");

        /// <summary>Every terminal field of the AcroForm.</summary>
        private IEnumerable<PS.PdfDictionary> Fields()
        {
            var catalog = Resolve(((PS.PdfDictionary)TrailerProperty.GetValue(Document)).Elements["/Root"]) as PS.PdfDictionary;
            var acroForm = catalog == null ? null : Resolve(catalog.Elements["/AcroForm"]) as PS.PdfDictionary;
            var fields = new List<PS.PdfDictionary>();
            if (acroForm != null)
                Collect(Resolve(acroForm.Elements["/Fields"]) as PS.PdfArray, fields, new HashSet<PS.PdfDictionary>());
            return fields;
        }

        private static void Collect(PS.PdfArray array, List<PS.PdfDictionary> fields, HashSet<PS.PdfDictionary> seen)
        {
            if (array == null)
                return;
            foreach (PS.PdfItem item in array.Elements)
            {
                if (!(Resolve(item) is PS.PdfDictionary field) || !seen.Add(field))
                    continue;
                if (Resolve(field.Elements["/Kids"]) is PS.PdfArray kids && kids.Elements.Any(k => (Resolve(k) as PS.PdfDictionary)?.Elements.ContainsKey("/T") == true))
                    Collect(kids, fields, seen);
                else
                    fields.Add(field);
            }
        }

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

        internal static PS.PdfItem Inherited(PS.PdfDictionary dictionary, string key)
        {
            for (int depth = 0; dictionary != null && depth < 64; depth++)
            {
                if (dictionary.Elements[key] != null)
                    return Resolve(dictionary.Elements[key]);
                dictionary = Resolve(dictionary.Elements["/Parent"]) as PS.PdfDictionary;
            }
            return null;
        }

        internal static PS.PdfItem Resolve(PS.PdfItem item) => item is PSA.PdfReference reference ? reference.Value : item;

        internal static string NameOf(PS.PdfItem item) => (Resolve(item) as PS.PdfName)?.Value.TrimStart('/');

        internal static string TextOf(PS.PdfItem item)
        {
            switch (Resolve(item))
            {
                case PS.PdfString text:
                    return text.Value;
                case PS.PdfName name:
                    return name.Value.TrimStart('/');
                default:
                    return null;
            }
        }

        internal static double? NumberOf(PS.PdfItem item)
        {
            switch (Resolve(item))
            {
                case PS.PdfInteger integer:
                    return integer.Value;
                case PS.PdfLongInteger longInteger:
                    return longInteger.Value;
                case PS.PdfReal real:
                    return real.Value;
                default:
                    return null;
            }
        }
    }
}
