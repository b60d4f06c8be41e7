// Stands in for the Pdfium.Net SDK's surface: the PDF object model, handed on to PDFsharp's object model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Patagames.Pdf.Enums;
using PS = PdfSharp.Pdf;
using PSA = PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net.BasicTypes
{
    /// <summary>
    /// A view of one PDFsharp item. Views are made afresh on every access; what they change is the
    /// PDFsharp object itself.
    /// </summary>
    public abstract class PdfTypeBase
    {
        internal PS.PdfItem Item;

        internal PdfTypeBase(PS.PdfItem item)
        {
            Item = item;
        }

        /// <summary>The object number of an indirect object, 0 for a direct one.</summary>
        public int ObjectNumber => (Item as PS.PdfObject)?.Reference?.ObjectNumber ?? 0;

        public IntPtr Handle => HandleTable.Get(Item);

        /// <summary>
        /// This object as T; an indirect reference is resolved first. A mismatch throws, or gives null
        /// when throwException is false.
        /// </summary>
        public T As<T>(bool throwException = true) where T : PdfTypeBase
        {
            if (this is T self)
                return self;
            if (this is PdfTypeIndirect indirect && indirect.Direct is T direct)
                return direct;
            if (throwException)
                throw new InvalidCastException($"A {GetType().Name} is not a {typeof(T).Name}.");
            return null;
        }

        public bool Is<T>() where T : PdfTypeBase => As<T>(false) != null;

        internal static PdfTypeBase Wrap(PS.PdfItem item)
        {
            switch (item)
            {
                case null:
                    return null;
                case PSA.PdfReference reference:
                    return new PdfTypeIndirect(reference);
                case PS.PdfDictionary dictionary:
                    return dictionary.Stream != null ? (PdfTypeBase)new PdfTypeStream(dictionary) : new PdfTypeDictionary(dictionary);
                case PS.PdfArray array:
                    return new PdfTypeArray(array);
                case PS.PdfName _:
                case PS.PdfNameObject _:
                    return new PdfTypeName(item);
                case PS.PdfString _:
                case PS.PdfStringObject _:
                    return new PdfTypeString(item);
                case PS.PdfBoolean _:
                case PS.PdfBooleanObject _:
                    return new PdfTypeBoolean(item);
                case PS.PdfNumber _:
                case PS.PdfNumberObject _:
                    return new PdfTypeNumber(item);
                case PS.PdfRectangle rectangle:
                    return new PdfTypeArray(new PS.PdfArray(null,
                        new PS.PdfReal(rectangle.X1), new PS.PdfReal(rectangle.Y1), new PS.PdfReal(rectangle.X2), new PS.PdfReal(rectangle.Y2)));
                default:
                    return new PdfTypeNull(item);
            }
        }

        /// <summary>The direct item: references are followed.</summary>
        internal static PS.PdfItem Resolve(PS.PdfItem item)
        {
            for (int i = 0; i < 32 && item is PSA.PdfReference reference; i++)
                item = reference.Value;
            return item is PSA.PdfReference ? null : item;
        }

        internal static string PdfName(string key) => key.StartsWith("/", StringComparison.Ordinal) ? key : "/" + key;

        internal static double? NumberOf(PS.PdfItem item)
        {
            switch (Resolve(item))
            {
                case PS.PdfInteger i: return i.Value;
                case PS.PdfLongInteger l: return l.Value;
                case PS.PdfReal r: return r.Value;
                case PS.PdfIntegerObject io: return io.Value;
                case PS.PdfLongIntegerObject lo: return lo.Value;
                case PS.PdfRealObject ro: return ro.Value;
                default: return null;
            }
        }

        /// <summary>The text of a string (decoded), or the value of a name or number.</summary>
        internal static string TextOf(PS.PdfItem item)
        {
            switch (Resolve(item))
            {
                case PS.PdfString s: return PdfTypeString.Decode(s.Value, s.Encoding);
                case PS.PdfStringObject so: return PdfTypeString.Decode(so.Value, so.Encoding);
                case PS.PdfName n: return n.Value.Substring(1);
                case PS.PdfNameObject no: return no.Value.Substring(1);
                case PS.PdfItem other when NumberOf(other) is double number: return number.ToString(CultureInfo.InvariantCulture);
                default: return null;
            }
        }
    }

    public class PdfTypeDictionary : PdfTypeBase, IEnumerable<KeyValuePair<string, PdfTypeBase>>
    {
        internal PdfTypeDictionary(PS.PdfDictionary dictionary) : base(dictionary)
        {
        }

        internal PS.PdfDictionary Dictionary => (PS.PdfDictionary)Item;

        private PS.PdfDictionary.DictionaryElements Elements => Dictionary.Elements;

        public static PdfTypeDictionary Create() => new PdfTypeDictionary(new PS.PdfDictionary());

        /// <summary>The value as stored (an indirect value is a PdfTypeIndirect), or null when absent.</summary>
        public PdfTypeBase this[string key]
        {
            get => Wrap(Elements[PdfName(key)]);
            set => SetAt(key, value);
        }

        public bool ContainsKey(string key) => Elements.ContainsKey(PdfName(key));

        public bool Remove(string key) => Elements.Remove(PdfName(key));

        public void SetAt(string key, PdfTypeBase value)
        {
            if (value == null)
                Remove(key);
            else
                Elements[PdfName(key)] = value.Item;
        }

        /// <summary>Sets a name; with a list the name becomes an indirect object of that document.</summary>
        public void SetNameAt(string key, string value, PdfIndirectList list = null)
        {
            if (list == null)
            {
                Elements[PdfName(key)] = new PS.PdfName(PdfName(value));
                return;
            }
            var name = new PS.PdfNameObject(list.Document.Doc, PdfName(value));
            list.Document.Doc.Internals.AddObject(name);
            Elements[PdfName(key)] = name.Reference;
        }

        public void SetIntegerAt(string key, int value) => Elements[PdfName(key)] = new PS.PdfInteger(value);

        public void SetBooleanAt(string key, bool value) => Elements[PdfName(key)] = new PS.PdfBoolean(value);

        public void SetStringAt(string key, string value) => Elements[PdfName(key)] = PdfTypeString.Create(value).Item;

        /// <summary>Stored as [left bottom right top].</summary>
        public void SetRectAt(string key, FS_RECTF rect) =>
            Elements[PdfName(key)] = new PS.PdfArray(null, new PS.PdfReal(rect.left), new PS.PdfReal(rect.bottom), new PS.PdfReal(rect.right), new PS.PdfReal(rect.top));

        public void SetMatrixAt(string key, FS_MATRIX matrix) =>
            Elements[PdfName(key)] = new PS.PdfArray(null, new PS.PdfReal(matrix.a), new PS.PdfReal(matrix.b), new PS.PdfReal(matrix.c),
                new PS.PdfReal(matrix.d), new PS.PdfReal(matrix.e), new PS.PdfReal(matrix.f));

        /// <summary>Stores a reference to the object, which joins the list's document if it is not yet indirect.</summary>
        public void SetIndirectAt(string key, PdfIndirectList list, PdfTypeBase obj) =>
            Elements[PdfName(key)] = list.ReferenceTo(obj);

        public void SetIndirectAt(string key, PdfIndirectList list, int objectNumber) =>
            Elements[PdfName(key)] = list.ReferenceTo(objectNumber);

        /// <summary>The direct value (references followed), or null when absent.</summary>
        public PdfTypeBase GetBy(string key) => Wrap(Resolve(Elements[PdfName(key)]));

        /// <summary>
        /// Decodes the value as a text string, the same as GetUnicodeBy below. In Pdfium.Net,
        /// GetStringBy gives the string's stored bytes undecoded, and only GetUnicodeBy turns
        /// PDFDocEncoding or UTF-16 into text.
        /// </summary>
        public string GetStringBy(string key) => TextOf(Elements[PdfName(key)]);

        public string GetUnicodeBy(string key) => TextOf(Elements[PdfName(key)]);

        public int GetIntegerBy(string key) => (int)(NumberOf(Elements[PdfName(key)]) ?? 0);

        public bool GetBooleanBy(string key)
        {
            switch (Resolve(Elements[PdfName(key)]))
            {
                case PS.PdfBoolean b: return b.Value;
                case PS.PdfBooleanObject bo: return bo.Value;
                default: return false;
            }
        }

        /// <summary>Reads [left bottom right top]; an absent or short array gives an empty rectangle.</summary>
        public FS_RECTF GetRectBy(string key)
        {
            if (!(Resolve(Elements[PdfName(key)]) is PS.PdfArray array) || array.Elements.Count < 4)
                return new FS_RECTF();
            float At(int i) => (float)(NumberOf(array.Elements[i]) ?? 0);
            return new FS_RECTF(At(0), At(3), At(2), At(1));
        }

        /// <summary>Enumerates a snapshot of the keys, so entries may be removed while enumerating.</summary>
        public IEnumerator<KeyValuePair<string, PdfTypeBase>> GetEnumerator()
        {
            foreach (string key in Elements.Keys.ToList())
            {
                PS.PdfItem value = Elements[key];
                if (value != null)
                    yield return new KeyValuePair<string, PdfTypeBase>(key.Substring(1), Wrap(value));
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfTypeArray : PdfTypeBase, IEnumerable<PdfTypeBase>
    {
        internal PdfTypeArray(PS.PdfArray array) : base(array)
        {
        }

        private PS.PdfArray.ArrayElements Elements => ((PS.PdfArray)Item).Elements;

        public static PdfTypeArray Create() => new PdfTypeArray(new PS.PdfArray());

        public int Count => Elements.Count;

        /// <summary>The item as stored (an indirect item is a PdfTypeIndirect).</summary>
        public PdfTypeBase this[int index]
        {
            get => Wrap(Elements[index]);
            set => Elements[index] = value.Item;
        }

        public PdfTypeBase GetAt(int index) => Wrap(Elements[index]);

        public float GetRealAt(int index) => (float)(NumberOf(Elements[index]) ?? 0);

        public int GetIntegerAt(int index) => (int)(NumberOf(Elements[index]) ?? 0);

        /// <summary>Adds the item; with a list, a reference to it is added instead.</summary>
        public void Add(PdfTypeBase item, PdfIndirectList list = null)
        {
            if (list != null)
                Elements.Add(list.ReferenceTo(item));
            else
                Elements.Add(item.Item);
        }

        public void AddReal(float value) => Elements.Add(new PS.PdfReal(value));

        public void AddInteger(int value) => Elements.Add(new PS.PdfInteger(value));

        public void AddName(string value) => Elements.Add(new PS.PdfName(PdfName(value)));

        public void AddIndirect(PdfIndirectList list, PdfTypeBase item) => Elements.Add(list.ReferenceTo(item));

        public void RemoveAt(int index) => Elements.RemoveAt(index);

        public void Clear() => Elements.Clear();

        public IEnumerator<PdfTypeBase> GetEnumerator()
        {
            foreach (PS.PdfItem item in Elements.ToList())
                yield return Wrap(item);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A stream: a PDFsharp dictionary that carries data.</summary>
    public class PdfTypeStream : PdfTypeBase
    {
        internal PdfTypeStream(PS.PdfDictionary dictionary) : base(dictionary)
        {
        }

        internal PS.PdfDictionary Owner => (PS.PdfDictionary)Item;

        public static PdfTypeStream Create()
        {
            var dictionary = new PS.PdfDictionary();
            dictionary.CreateStream(new byte[0]);
            return new PdfTypeStream(dictionary);
        }

        /// <summary>
        /// Sets the stream's data, taken as stored (encoded as the dictionary's Filter says), and makes
        /// the given dictionary the stream's own: what is set on it afterwards lands in the stream.
        /// </summary>
        public void Init(byte[] data, PdfTypeDictionary dictionary)
        {
            PS.PdfDictionary owner = Owner;
            if (dictionary != null && !ReferenceEquals(dictionary.Item, owner))
            {
                PS.PdfDictionary source = dictionary.Dictionary;
                foreach (string key in source.Elements.Keys.ToList())
                    owner.Elements[key] = source.Elements[key];
                dictionary.Item = owner;
            }
            owner.Stream.Value = data ?? new byte[0];
        }

        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(Owner);

        /// <summary>The data with the stream's filters undone.</summary>
        public byte[] DecodedData
        {
            get
            {
                PS.PdfItem filter = Resolve(Owner.Elements["/Filter"]);
                if (filter == null || filter is PS.PdfArray array && array.Elements.Count == 0)
                    return (byte[])Owner.Stream.Value.Clone();
                return Owner.Stream.UnfilteredValue;
            }
        }
    }

    public class PdfTypeIndirect : PdfTypeBase
    {
        internal PdfTypeIndirect(PSA.PdfReference reference) : base(reference)
        {
        }

        internal PSA.PdfReference Reference => (PSA.PdfReference)Item;

        public int Number => Reference.ObjectNumber;

        /// <summary>The object the reference points to.</summary>
        public PdfTypeBase Direct => Wrap(Reference.Value);

        /// <summary>The indirect objects of the document the reference belongs to.</summary>
        public PdfIndirectList List
        {
            get
            {
                PdfDocument document = PdfDocument.FromPdfSharp(Reference.Document);
                return document == null ? null : PdfIndirectList.FromPdfDocument(document);
            }
        }
    }

    public class PdfTypeName : PdfTypeBase
    {
        internal PdfTypeName(PS.PdfItem item) : base(item)
        {
        }

        /// <summary>The name without its leading slash.</summary>
        public string Value => TextOf(Item);
    }

    public class PdfTypeString : PdfTypeBase
    {
        // PDFDocEncoding where it differs from Latin-1: 0x18-0x1F and 0x80-0xA0.
        private const string DocEncoding18 = "\u02D8\u02C7\u02C6\u02D9\u02DD\u02DB\u02DA\u02DC";
        private const string DocEncoding80 =
            "\u2022\u2020\u2021\u2026\u2014\u2013\u0192\u2044\u2039\u203A\u2212\u2030\u201E\u201C\u201D\u2018" +
            "\u2019\u201A\u2122\uFB01\uFB02\u0141\u0152\u0160\u0178\u017D\u0131\u0142\u0153\u0161\u017E\uFFFD\u20AC";

        internal PdfTypeString(PS.PdfItem item) : base(item)
        {
        }

        /// <summary>
        /// A text string: kept in PDFDocEncoding when every character fits, else UTF-16 with a byte
        /// order mark; isUnicode asks for UTF-16 always.
        /// </summary>
        public static PdfTypeString Create(string value, bool isUnicode = false)
        {
            value = value ?? "";
            bool unicode = isUnicode || value.Any(ch => ch >= 0x80 && (ch <= 0xA0 || ch > 0xFF) || ch >= 0x18 && ch <= 0x1F);
            return new PdfTypeString(new PS.PdfString(value, unicode ? PS.PdfStringEncoding.Unicode : PS.PdfStringEncoding.RawEncoding));
        }

        /// <summary>The string decoded as a PDF text string.</summary>
        public string UnicodeString => TextOf(Item);

        internal static string Decode(string value, PS.PdfStringEncoding encoding)
        {
            if (encoding == PS.PdfStringEncoding.Unicode || value == null)
                return value;
            var text = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (ch >= 0x18 && ch <= 0x1F)
                    text.Append(DocEncoding18[ch - 0x18]);
                else if (ch >= 0x80 && ch <= 0xA0)
                    text.Append(DocEncoding80[ch - 0x80]);
                else
                    text.Append(ch);
            }
            return text.ToString();
        }
    }

    public class PdfTypeNumber : PdfTypeBase
    {
        internal PdfTypeNumber(PS.PdfItem item) : base(item)
        {
        }

        public static PdfTypeNumber Create(int value) => new PdfTypeNumber(new PS.PdfInteger(value));

        public static PdfTypeNumber Create(float value) => new PdfTypeNumber(new PS.PdfReal(value));

        public float FloatValue => (float)(NumberOf(Item) ?? 0);
    }

    public class PdfTypeBoolean : PdfTypeBase
    {
        internal PdfTypeBoolean(PS.PdfItem item) : base(item)
        {
        }

        public bool Value => Item is PS.PdfBoolean b ? b.Value : ((PS.PdfBooleanObject)Item).Value;
    }

    public class PdfTypeNull : PdfTypeBase
    {
        internal PdfTypeNull(PS.PdfItem item) : base(item)
        {
        }
    }

    /// <summary>The indirect objects of a document, by object number.</summary>
    public class PdfIndirectList : IEnumerable<PdfTypeBase>
    {
        internal readonly PdfDocument Document;

        private PdfIndirectList(PdfDocument document)
        {
            Document = document;
        }

        public static PdfIndirectList FromPdfDocument(PdfDocument document) => new PdfIndirectList(document);

        /// <summary>The object with that number, or null.</summary>
        public PdfTypeBase this[int objectNumber] => PdfTypeBase.Wrap(Document.FindObject(objectNumber));

        /// <summary>Makes the object indirect in this document and returns its object number.</summary>
        public int Add(PdfTypeBase obj)
        {
            PS.PdfObject pdfObject = obj.Item as PS.PdfObject;
            if (pdfObject == null)
            {
                pdfObject = ToObject(obj.Item);
                obj.Item = pdfObject;
            }
            if (!pdfObject.IsIndirect)
                Document.Doc.Internals.AddObject(pdfObject);
            return pdfObject.Reference.ObjectNumber;
        }

        /// <summary>Takes the object out of the document; references to it no longer find it there.</summary>
        public void Remove(int objectNumber) => Document.RemoveObject(objectNumber);

        internal PSA.PdfReference ReferenceTo(PdfTypeBase obj)
        {
            if (obj is PdfTypeIndirect indirect)
                return indirect.Reference;
            Add(obj);
            return ((PS.PdfObject)obj.Item).Reference;
        }

        internal PSA.PdfReference ReferenceTo(int objectNumber) =>
            Document.FindObject(objectNumber)?.Reference ?? throw new ArgumentException($"No object {objectNumber} in the document.", nameof(objectNumber));

        private PS.PdfObject ToObject(PS.PdfItem item)
        {
            PS.PdfDocument doc = Document.Doc;
            switch (item)
            {
                case PS.PdfName name: return new PS.PdfNameObject(doc, name.Value);
                case PS.PdfString s: return new PS.PdfStringObject(s.Value, s.Encoding);
                case PS.PdfBoolean b: return new PS.PdfBooleanObject(doc, b.Value);
                case PS.PdfInteger i: return new PS.PdfIntegerObject(doc, i.Value);
                case PS.PdfLongInteger l: return new PS.PdfLongIntegerObject(doc, l.Value);
                case PS.PdfReal r: return new PS.PdfRealObject(doc, r.Value);
                default: return new PS.PdfNullObject(doc);
            }
        }

        public IEnumerator<PdfTypeBase> GetEnumerator()
        {
            foreach (PS.PdfObject pdfObject in Document.Doc.Internals.GetAllObjects())
                yield return PdfTypeBase.Wrap(pdfObject);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The cross-reference entries of a document.</summary>
    public class PdfCrossReferenceTable : IEnumerable<PdfCrossRefItem>
    {
        private readonly PdfDocument _document;

        private PdfCrossReferenceTable(PdfDocument document)
        {
            _document = document;
        }

        public static PdfCrossReferenceTable FromPdfDocument(PdfDocument document) => new PdfCrossReferenceTable(document);

        public void Remove(int objectNumber) => _document.RemoveObject(objectNumber);

        public IEnumerator<PdfCrossRefItem> GetEnumerator()
        {
            foreach (PS.PdfObject pdfObject in _document.Doc.Internals.GetAllObjects())
                yield return new PdfCrossRefItem(pdfObject.Reference.ObjectNumber);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfCrossRefItem
    {
        internal PdfCrossRefItem(int objectNumber)
        {
            ObjectNumber = objectNumber;
        }

        public int ObjectNumber { get; }
    }
}
