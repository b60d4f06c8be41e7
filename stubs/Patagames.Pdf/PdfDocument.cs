// Stands in for the Pdfium.Net SDK's surface: documents and pages, read through PDFsharp and saved by ObjectWriter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.EventArguments;
using Patagames.Pdf.Net.Exceptions;
using Patagames.Pdf.Net.Wrappers;
using PdfSharp.Pdf.IO;
using PS = PdfSharp.Pdf;
using PSA = PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net
{
    /// <summary>
    /// A PDF document. Its objects live in a PDFsharp document opened without changes, so that what is
    /// in memory matches the loaded bytes until the callers change it.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private static readonly ConditionalWeakTable<PS.PdfDocument, PdfDocument> Documents = new ConditionalWeakTable<PS.PdfDocument, PdfDocument>();
        private static readonly PropertyInfo TrailerProperty =
            typeof(PS.PdfDocument).GetProperty("Trailer", BindingFlags.Instance | BindingFlags.NonPublic);

        internal readonly PS.PdfDocument Doc;
        internal readonly byte[] Original;
        internal readonly string Password;
        internal readonly Dictionary<int, ObjectWriter.Snapshot> Baseline;
        internal PS.PdfDictionary SubstitutionFont;
        private TextSource _textSource;

        private PdfDocument(PS.PdfDocument doc, byte[] original, string password, PdfForms forms)
        {
            Doc = doc;
            Original = original;
            Password = password;
            Documents.Add(doc, this);
            Pages = new PdfPageCollection(this);
            Baseline = ObjectWriter.TakeSnapshot(this);
            if (forms != null)
            {
                FormFill = forms;
                forms.Attach(this);
            }
        }

        /// <summary>Reads the whole stream, from its start, and loads the document from those bytes.</summary>
        public static PdfDocument Load(Stream stream, PdfForms forms = null, string password = null, bool leaveOpen = false)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (stream.CanSeek)
                stream.Position = 0;
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return Load(buffer.ToArray(), forms, password);
        }

        public static PdfDocument Load(byte[] data, PdfForms forms = null, string password = null)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            PS.PdfDocument doc;
            try
            {
                // PDFsharp asks the provider only when the password does not open the document.
                doc = PdfReader.Open(new MemoryStream(data, false), string.IsNullOrEmpty(password) ? null : password, PdfDocumentOpenMode.Import,
                    args => args.Abort = true);
            }
            catch (Exception e)
            {
                throw new BadFormatException("The data is not a PDF document that can be read: " + e.Message, e);
            }
            if (doc == null)
                throw new InvalidPasswordException("The password does not open the document.");
            return new PdfDocument(doc, (byte[])data.Clone(), password, forms);
        }

        internal static PdfDocument FromPdfSharp(PS.PdfDocument doc) =>
            doc != null && Documents.TryGetValue(doc, out PdfDocument document) ? document : null;

        public IntPtr Handle => HandleTable.Get(this);

        public PdfPageCollection Pages { get; }

        /// <summary>The form-fill object handed to Load, or null.</summary>
        public PdfForms FormFill { get; }

        /// <summary>The document catalog.</summary>
        public PdfTypeDictionary Root => new PdfTypeDictionary(RootDictionary);

        /// <summary>The Title of the document information dictionary.</summary>
        public string Title
        {
            get
            {
                var info = PdfTypeBase.Resolve(Trailer.Elements["/Info"]) as PS.PdfDictionary;
                return info == null ? null : PdfTypeBase.TextOf(info.Elements["/Title"]);
            }
        }

        /// <summary>The P entry of the encryption dictionary; an unencrypted document permits everything.</summary>
        public PdfUserAccessPermission Permission
        {
            get
            {
                var encrypt = PdfTypeBase.Resolve(Trailer.Elements["/Encrypt"]) as PS.PdfDictionary;
                double? p = encrypt == null ? null : PdfTypeBase.NumberOf(encrypt.Elements["/P"]);
                return (PdfUserAccessPermission)(p.HasValue ? unchecked((int)(long)p.Value) : -1);
            }
        }

        /// <summary>
        /// Writes the document. Incremental keeps every loaded byte and appends the changed and new
        /// objects with a cross-reference section of their own; otherwise the whole file is written anew.
        /// version is the PDF version times ten (17 for 1.7); 0 keeps the document's own.
        /// </summary>
        public void Save(Stream stream, SaveFlags flags, int version = 0)
        {
            byte[] bytes = ObjectWriter.Save(this, IsIncremental(flags), version);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public void Save(string path, SaveFlags flags, int version = 0)
        {
            File.WriteAllBytes(path, ObjectWriter.Save(this, IsIncremental(flags), version));
        }

        public void Dispose()
        {
            Pages.UnloadAll();
            _textSource?.Dispose();
            _textSource = null;
        }

        private static bool IsIncremental(SaveFlags flags) =>
            (flags & (SaveFlags.Incremental | SaveFlags.NoIncremental)) == SaveFlags.Incremental;

        internal PS.PdfDictionary Trailer => (PS.PdfDictionary)TrailerProperty.GetValue(Doc);

        internal PS.PdfDictionary RootDictionary =>
            PdfTypeBase.Resolve(Trailer.Elements["/Root"]) as PS.PdfDictionary ?? throw new BadFormatException("The document has no catalog.");

        internal PS.PdfObject FindObject(int objectNumber) =>
            Doc.Internals.GetAllObjects().FirstOrDefault(o => o.Reference?.ObjectNumber == objectNumber);

        internal void RemoveObject(int objectNumber)
        {
            PS.PdfObject pdfObject = FindObject(objectNumber);
            if (pdfObject != null)
                Doc.Internals.RemoveObject(pdfObject);
        }

        /// <summary>The document as it now stands, written whole and without page rotation, for the text extractor.</summary>
        internal UglyToad.PdfPig.PdfDocument TextDocument
        {
            get
            {
                byte[] current = ObjectWriter.SaveForText(this);
                if (_textSource == null || !_textSource.Bytes.SequenceEqual(current))
                {
                    _textSource?.Dispose();
                    _textSource = new TextSource(current);
                }
                return _textSource.Document;
            }
        }

        private sealed class TextSource : IDisposable
        {
            public readonly byte[] Bytes;
            public readonly UglyToad.PdfPig.PdfDocument Document;

            public TextSource(byte[] bytes)
            {
                Bytes = bytes;
                Document = UglyToad.PdfPig.PdfDocument.Open(bytes, new UglyToad.PdfPig.ParsingOptions { UseLenientParsing = true, SkipMissingFonts = true });
            }

            public void Dispose() => Document.Dispose();
        }
    }

    /// <summary>The pages of a document, in page-tree order.</summary>
    public class PdfPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocument _document;
        private readonly List<PS.PdfDictionary> _pages = new List<PS.PdfDictionary>();
        private readonly Dictionary<int, PdfPage> _loaded = new Dictionary<int, PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            _document = document;
            var seen = new HashSet<PS.PdfDictionary>();
            Collect(PdfTypeBase.Resolve(document.RootDictionary.Elements["/Pages"]) as PS.PdfDictionary, seen);
        }

        /// <summary>Raised when a page is loaded, that is on first access or the first access after it was disposed.</summary>
        public event EventHandler<PdfPageEventArgs> PageLoaded;

        public int Count => _pages.Count;

        public int CurrentIndex { get; set; }

        public PdfPage this[int index]
        {
            get
            {
                if (index < 0 || index >= _pages.Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                if (!_loaded.TryGetValue(index, out PdfPage page))
                {
                    page = new PdfPage(_document, index, _pages[index]);
                    _loaded[index] = page;
                    PageLoaded?.Invoke(this, new PdfPageEventArgs(page));
                }
                return page;
            }
        }

        public int GetPageIndex(PdfPage page) => page != null && page.Document == _document ? page.PageIndex : -1;

        public IEnumerator<PdfPage> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal PS.PdfDictionary GetPageDictionary(int index) => _pages[index];

        internal int IndexOf(PS.PdfDictionary pageDictionary) => _pages.IndexOf(pageDictionary);

        internal void Unload(PdfPage page)
        {
            if (_loaded.TryGetValue(page.PageIndex, out PdfPage loaded) && loaded == page)
                _loaded.Remove(page.PageIndex);
        }

        internal void UnloadAll() => _loaded.Clear();

        private void Collect(PS.PdfDictionary node, HashSet<PS.PdfDictionary> seen)
        {
            if (node == null || !seen.Add(node))
                return;
            if (PdfTypeBase.Resolve(node.Elements["/Kids"]) is PS.PdfArray kids)
            {
                foreach (PS.PdfItem kid in kids.Elements)
                    Collect(PdfTypeBase.Resolve(kid) as PS.PdfDictionary, seen);
            }
            else if (PdfTypeBase.TextOf(node.Elements["/Type"]) != "Pages")
            {
                _pages.Add(node);
            }
        }
    }

    public class PdfPage : IDisposable
    {
        private readonly PS.PdfDictionary _page;
        private PdfText _text;

        internal PdfPage(PdfDocument document, int index, PS.PdfDictionary page)
        {
            Document = document;
            PageIndex = index;
            _page = page;
        }

        public PdfDocument Document { get; }

        public int PageIndex { get; }

        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(_page);

        /// <summary>Width in points as the page is shown, after its rotation.</summary>
        public float Width
        {
            get
            {
                GetSize(_page, out float width, out _);
                return width;
            }
        }

        /// <summary>Height in points as the page is shown, after its rotation.</summary>
        public float Height
        {
            get
            {
                GetSize(_page, out _, out float height);
                return height;
            }
        }

        /// <summary>The page's Rotate entry (inherited where the page has none).</summary>
        public PageRotate Rotation
        {
            get => RotationOf(_page);
            set => _page.Elements["/Rotate"] = new PS.PdfInteger(90 * (int)value);
        }

        /// <summary>The characters on the page and their positions.</summary>
        public PdfText Text => _text ?? (_text = new PdfText(this));

        /// <summary>The page's annotations, or null when the page has no Annots entry.</summary>
        public PdfAnnotationCollection Annots =>
            _page.Elements.ContainsKey("/Annots") ? new PdfAnnotationCollection(this) : null;

        /// <summary>Gives the page an empty indirect Annots array when it has none.</summary>
        public void CreateAnnotations()
        {
            if (_page.Elements.ContainsKey("/Annots"))
                return;
            var annots = new PS.PdfArray();
            Document.Doc.Internals.AddObject(annots);
            _page.Elements["/Annots"] = annots.Reference;
        }

        /// <summary>
        /// The renderer is not rebuilt: the bitmap keeps what it holds (callers fill it white first).
        /// </summary>
        public void Render(PdfBitmap bitmap, int startX, int startY, int sizeX, int sizeY, PageRotate rotate, RenderFlags flags)
        {
            if (bitmap == null)
                throw new ArgumentNullException(nameof(bitmap));
        }

        /// <summary>Unloads the page; the next access through the page collection loads it again.</summary>
        public void Dispose()
        {
            _text = null;
            Document.Pages.Unload(this);
        }

        internal PS.PdfDictionary PageDictionary => _page;

        internal static PS.PdfItem Inherited(PS.PdfDictionary page, string key)
        {
            PS.PdfDictionary node = page;
            for (int depth = 0; node != null && depth < 64; depth++)
            {
                PS.PdfItem value = node.Elements[key];
                if (value != null)
                    return PdfTypeBase.Resolve(value);
                node = PdfTypeBase.Resolve(node.Elements["/Parent"]) as PS.PdfDictionary;
            }
            return null;
        }

        internal static PageRotate RotationOf(PS.PdfDictionary page)
        {
            int degrees = (int)(PdfTypeBase.NumberOf(Inherited(page, "/Rotate")) ?? 0);
            return (PageRotate)((((degrees / 90) % 4) + 4) % 4);
        }

        /// <summary>The crop box (else the media box, else Letter size) as [left bottom right top].</summary>
        internal static FS_RECTF Box(PS.PdfDictionary page)
        {
            PS.PdfArray box = (Inherited(page, "/CropBox") ?? Inherited(page, "/MediaBox")) as PS.PdfArray;
            if (box == null || box.Elements.Count < 4)
                return new FS_RECTF(0, 792, 612, 0);
            float At(int i) => (float)(PdfTypeBase.NumberOf(box.Elements[i]) ?? 0);
            return new FS_RECTF(Math.Min(At(0), At(2)), Math.Max(At(1), At(3)), Math.Max(At(0), At(2)), Math.Min(At(1), At(3)));
        }

        internal static void GetFrame(PS.PdfDictionary page, out FS_RECTF box, out int quarterTurns)
        {
            box = Box(page);
            quarterTurns = (int)RotationOf(page);
        }

        internal static void GetSize(PS.PdfDictionary page, out float width, out float height)
        {
            FS_RECTF box = Box(page);
            width = box.Width;
            height = box.Height;
            if ((int)RotationOf(page) % 2 == 1)
            {
                float swap = width;
                width = height;
                height = swap;
            }
        }
    }
}
