// Stands in for the Pdfium.Net SDK's surface: writes a document's PDFsharp objects, in full or as an incremental update.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using PS = PdfSharp.Pdf;
using PSA = PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf
{
    /// <summary>
    /// Serializes PDFsharp objects. An incremental save appends to the loaded bytes the objects that
    /// differ from what was loaded (compared through their serialization), free entries for removed
    /// ones, and a cross-reference section whose trailer points back (Prev) to the loaded one.
    /// </summary>
    internal static class ObjectWriter
    {
        private static readonly ConditionalWeakTable<PS.PdfObject, object> Forced = new ConditionalWeakTable<PS.PdfObject, object>();
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        internal sealed class Snapshot
        {
            public int Generation;
            public string Text;
            public byte[] Data;
        }

        internal static void SetForced(PS.PdfObject pdfObject, bool forced)
        {
            lock (Forced)
            {
                Forced.Remove(pdfObject);
                if (forced)
                    Forced.Add(pdfObject, null);
            }
        }

        private static bool IsForced(PS.PdfObject pdfObject)
        {
            lock (Forced)
                return Forced.TryGetValue(pdfObject, out _);
        }

        internal static Dictionary<int, Snapshot> TakeSnapshot(PdfDocument document)
        {
            var snapshots = new Dictionary<int, Snapshot>();
            foreach (PS.PdfObject pdfObject in document.Doc.Internals.GetAllObjects())
                snapshots[pdfObject.Reference.ObjectNumber] = Snap(pdfObject);
            return snapshots;
        }

        private static Snapshot Snap(PS.PdfObject pdfObject) =>
            new Snapshot
            {
                Generation = pdfObject.Reference.GenerationNumber,
                Text = Serialize(pdfObject, false),
                Data = (pdfObject as PS.PdfDictionary)?.Stream?.Value
            };

        private static bool Differs(Snapshot snapshot, PS.PdfObject pdfObject) =>
            !ReferenceEquals(snapshot.Data, (pdfObject as PS.PdfDictionary)?.Stream?.Value) ||
            snapshot.Text != Serialize(pdfObject, false);

        internal static byte[] Save(PdfDocument document, bool incremental, int version) =>
            incremental ? SaveIncremental(document) : SaveFull(document, version, false);

        /// <summary>
        /// The whole document with the pages' Rotate entries left out, for the text extractor, which
        /// would otherwise report positions turned with the page rather than in page space.
        /// </summary>
        internal static byte[] SaveForText(PdfDocument document) => SaveFull(document, 0, true);

        private static byte[] SaveIncremental(PdfDocument document)
        {
            Dictionary<int, PS.PdfObject> current = document.Doc.Internals.GetAllObjects()
                .GroupBy(o => o.Reference.ObjectNumber).ToDictionary(g => g.Key, g => g.Last());
            var changed = current
                .Where(pair => !document.Baseline.TryGetValue(pair.Key, out Snapshot snapshot) || IsForced(pair.Value) || Differs(snapshot, pair.Value))
                .OrderBy(pair => pair.Key).ToList();
            var removed = document.Baseline.Keys.Where(number => !current.ContainsKey(number)).OrderBy(n => n).ToList();
            if (changed.Count == 0 && removed.Count == 0)
                return (byte[])document.Original.Clone();
            // Each update of an encrypted document lists its encryption dictionary again: PDFsharp
            // resolves a trailer's Encrypt entry only through the section that trailer closes, and
            // can't read a file with two updates otherwise.
            if (PdfTypeBase.Resolve(document.Trailer.Elements["/Encrypt"]) is PS.PdfObject encryption && encryption.Reference != null &&
                changed.All(pair => pair.Key != encryption.Reference.ObjectNumber))
            {
                changed.Add(new KeyValuePair<int, PS.PdfObject>(encryption.Reference.ObjectNumber, encryption));
                changed.Sort((a, b) => a.Key.CompareTo(b.Key));
            }

            var output = new MemoryStream();
            output.Write(document.Original, 0, document.Original.Length);
            byte last = document.Original.Length > 0 ? document.Original[document.Original.Length - 1] : (byte)'\n';
            if (last != '\n' && last != '\r')
                Write(output, "\n");

            // entry: object number -> (offset or 0, generation, in use)
            var entries = new SortedDictionary<int, (long Offset, int Generation, bool InUse)>();
            Encryptor encryptor = Encryptor.For(document);
            foreach (var pair in changed)
            {
                int generation = pair.Value.Reference.GenerationNumber;
                entries[pair.Key] = (output.Position, generation, true);
                WriteObject(output, pair.Value, pair.Key, generation, false, encryptor);
            }
            foreach (int number in removed)
                entries[number] = (0, Math.Min(document.Baseline[number].Generation + 1, 65535), false);

            PS.PdfDictionary trailer = document.Trailer;
            int size = Math.Max((int)(PdfTypeBase.NumberOf(trailer.Elements["/Size"]) ?? 0),
                Math.Max(current.Keys.DefaultIfEmpty(0).Max(), removed.DefaultIfEmpty(0).Max()) + 1);
            long previous = FindStartXref(document.Original);

            if (previous >= 0 && IsCrossReferenceStream(document.Original, previous))
            {
                WriteCrossReferenceStream(output, trailer, entries, size, previous);
            }
            else
            {
                long position = output.Position;
                var xref = new StringBuilder("xref\n");
                foreach (var section in Sections(entries.Keys.ToList()))
                {
                    xref.Append(section[0]).Append(' ').Append(section.Count).Append('\n');
                    foreach (int number in section)
                    {
                        var entry = entries[number];
                        xref.Append(entry.Offset.ToString("D10")).Append(' ').Append(entry.Generation.ToString("D5"))
                            .Append(entry.InUse ? " n\r\n" : " f\r\n");
                    }
                }
                Write(output, xref.ToString());
                Write(output, "trailer\n");
                Write(output, TrailerText(trailer, size, previous, true));
                Write(output, "\nstartxref\n" + position + "\n%%EOF\n");
            }
            return output.ToArray();
        }

        private static byte[] SaveFull(PdfDocument document, int version, bool withoutRotation)
        {
            PS.PdfDictionary trailer = document.Trailer;
            Encryptor encryptor = withoutRotation ? null : Encryptor.For(document);
            var objects = new SortedDictionary<int, PS.PdfObject>();
            var pending = new Stack<PS.PdfItem>();
            pending.Push(trailer.Elements["/Root"]);
            if (trailer.Elements["/Info"] != null)
                pending.Push(trailer.Elements["/Info"]);
            if (encryptor != null)
                pending.Push(trailer.Elements["/Encrypt"]);
            var visited = new HashSet<PS.PdfItem>();
            while (pending.Count > 0)
            {
                PS.PdfItem item = pending.Pop();
                if (item == null || !visited.Add(item))
                    continue;
                switch (item)
                {
                    case PSA.PdfReference reference when reference.Value != null:
                        objects[reference.ObjectNumber] = reference.Value;
                        pending.Push(reference.Value);
                        break;
                    case PS.PdfDictionary dictionary:
                        foreach (string key in dictionary.Elements.Keys)
                            pending.Push(dictionary.Elements[key]);
                        break;
                    case PS.PdfArray array:
                        foreach (PS.PdfItem element in array.Elements)
                            pending.Push(element);
                        break;
                }
            }

            int versionNumber = version > 0 ? version : document.Doc.Version;
            var output = new MemoryStream();
            Write(output, $"%PDF-{versionNumber / 10}.{versionNumber % 10}\n%\u00E2\u00E3\u00CF\u00D3\n");
            int size = (objects.Count == 0 ? 0 : objects.Keys.Max()) + 1;
            var offsets = new Dictionary<int, (long Offset, int Generation)>();
            foreach (var pair in objects)
            {
                int generation = pair.Value.Reference?.GenerationNumber ?? 0;
                offsets[pair.Key] = (output.Position, generation);
                WriteObject(output, pair.Value, pair.Key, generation, withoutRotation, encryptor);
            }

            long position = output.Position;
            Write(output, CrossReferenceTable(offsets, size));
            Write(output, "trailer\n");
            Write(output, TrailerText(trailer, size, -1, encryptor != null));
            Write(output, "\nstartxref\n" + position + "\n%%EOF\n");
            return output.ToArray();
        }

        /// <summary>A cross-reference section of the numbers 0 to size - 1; a number without an offset is free.</summary>
        internal static string CrossReferenceTable(IDictionary<int, (long Offset, int Generation)> offsets, int size)
        {
            var xref = new StringBuilder("xref\n0 " + size + "\n");
            for (int number = 0; number < size; number++)
            {
                if (offsets.TryGetValue(number, out var entry))
                    xref.Append(entry.Offset.ToString("D10")).Append(' ').Append(entry.Generation.ToString("D5")).Append(" n\r\n");
                else
                    xref.Append("0000000000 65535 f\r\n");
            }
            return xref.ToString();
        }

        private static string TrailerText(PS.PdfDictionary trailer, int size, long previous, bool keepEncryption)
        {
            var text = new Serializer();
            text.Raw("<< /Size " + size);
            foreach (string key in keepEncryption ? new[] { "/Root", "/Info", "/ID", "/Encrypt" } : new[] { "/Root", "/Info", "/ID" })
            {
                PS.PdfItem value = trailer.Elements[key];
                if (value == null)
                    continue;
                text.Raw(" " + key + " ");
                text.Item(value);
            }
            if (previous >= 0)
                text.Raw(" /Prev " + previous);
            text.Raw(" >>");
            return text.ToString();
        }

        private static void WriteCrossReferenceStream(MemoryStream output, PS.PdfDictionary trailer,
            SortedDictionary<int, (long Offset, int Generation, bool InUse)> entries, int size, long previous)
        {
            int streamNumber = size;
            long position = output.Position;
            entries[streamNumber] = (position, 0, true);
            size = streamNumber + 1;

            var data = new MemoryStream();
            var index = new StringBuilder();
            foreach (var section in Sections(entries.Keys.ToList()))
            {
                index.Append(section[0]).Append(' ').Append(section.Count).Append(' ');
                foreach (int number in section)
                {
                    var entry = entries[number];
                    long field2 = entry.InUse ? entry.Offset : 0;
                    data.WriteByte((byte)(entry.InUse ? 1 : 0));
                    data.WriteByte((byte)(field2 >> 24));
                    data.WriteByte((byte)(field2 >> 16));
                    data.WriteByte((byte)(field2 >> 8));
                    data.WriteByte((byte)field2);
                    data.WriteByte((byte)(entry.Generation >> 8));
                    data.WriteByte((byte)entry.Generation);
                }
            }
            byte[] bytes = data.ToArray();
            string head = TrailerText(trailer, size, previous, true);
            head = "<< /Type /XRef /W [1 4 2] /Index [" + index.ToString().TrimEnd() + "] /Length " + bytes.Length + " " + head.Substring(3);
            Write(output, streamNumber + " 0 obj\n" + head + "\nstream\n");
            output.Write(bytes, 0, bytes.Length);
            Write(output, "\nendstream\nendobj\nstartxref\n" + position + "\n%%EOF\n");
        }

        private static IEnumerable<List<int>> Sections(List<int> numbers)
        {
            var section = new List<int>();
            foreach (int number in numbers)
            {
                if (section.Count > 0 && number != section[section.Count - 1] + 1)
                {
                    yield return section;
                    section = new List<int>();
                }
                section.Add(number);
            }
            if (section.Count > 0)
                yield return section;
        }

        private static long FindStartXref(byte[] data)
        {
            byte[] keyword = Latin1.GetBytes("startxref");
            for (int i = data.Length - keyword.Length; i >= 0; i--)
            {
                int k = 0;
                while (k < keyword.Length && data[i + k] == keyword[k])
                    k++;
                if (k < keyword.Length)
                    continue;
                int p = i + keyword.Length;
                while (p < data.Length && (data[p] == ' ' || data[p] == '\r' || data[p] == '\n' || data[p] == '\t'))
                    p++;
                long value = 0;
                int digits = 0;
                for (; p < data.Length && data[p] >= '0' && data[p] <= '9'; p++, digits++)
                    value = value * 10 + (data[p] - '0');
                return digits > 0 ? value : -1;
            }
            return -1;
        }

        private static bool IsCrossReferenceStream(byte[] data, long offset)
        {
            long p = offset;
            while (p < data.Length && (data[p] == ' ' || data[p] == '\r' || data[p] == '\n' || data[p] == '\t'))
                p++;
            return !(p + 4 <= data.Length && data[p] == 'x' && data[p + 1] == 'r' && data[p + 2] == 'e' && data[p + 3] == 'f');
        }

        private static void WriteObject(Stream output, PS.PdfObject pdfObject, int number, int generation, bool withoutRotation, Encryptor encryptor)
        {
            Write(output, number + " " + generation + " obj\n");
            bool encrypted = encryptor != null && !encryptor.IsEncryptionDictionary(pdfObject);
            var serializer = new Serializer { WithoutRotation = withoutRotation, Encryptor = encrypted ? encryptor : null };
            if (encrypted)
                encryptor.Enter(pdfObject);
            try
            {
                serializer.Item(pdfObject, true);
            }
            finally
            {
                if (encrypted)
                    encryptor.Leave();
            }
            byte[] body = serializer.ToArray();
            output.Write(body, 0, body.Length);
            Write(output, "\nendobj\n");
        }

        internal static string Serialize(PS.PdfItem item, bool withData)
        {
            var serializer = new Serializer();
            serializer.Item(item, withData);
            return serializer.ToString();
        }

        private static void Write(Stream output, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Writes PDF syntax for one item; an indirect object inside another is written as its reference.</summary>
        private sealed class Serializer
        {
            private readonly MemoryStream _buffer = new MemoryStream();

            public bool WithoutRotation;

            public Encryptor Encryptor;

            public void Raw(string text)
            {
                byte[] bytes = Latin1.GetBytes(text);
                _buffer.Write(bytes, 0, bytes.Length);
            }

            public byte[] ToArray() => _buffer.ToArray();

            public override string ToString() => Latin1.GetString(_buffer.ToArray());

            public void Item(PS.PdfItem item, bool withData = false, bool top = true)
            {
                if (!top && item is PS.PdfObject nested && nested.IsIndirect)
                {
                    Reference(nested.Reference);
                    return;
                }
                switch (item)
                {
                    case null:
                        Raw("null");
                        break;
                    case PSA.PdfReference reference:
                        Reference(reference);
                        break;
                    case PS.PdfDictionary dictionary:
                        Dictionary(dictionary, withData);
                        break;
                    case PS.PdfArray array:
                        Raw("[");
                        bool first = true;
                        foreach (PS.PdfItem element in array.Elements)
                        {
                            if (!first)
                                Raw(" ");
                            first = false;
                            Item(element, false, false);
                        }
                        Raw("]");
                        break;
                    case PS.PdfName name:
                        Name(name.Value);
                        break;
                    case PS.PdfNameObject nameObject:
                        Name(nameObject.Value);
                        break;
                    case PS.PdfString s:
                        String(s.Value, s.Encoding, s.HexLiteral);
                        break;
                    case PS.PdfStringObject so:
                        String(so.Value, so.Encoding, so.HexLiteral);
                        break;
                    case PS.PdfBoolean b:
                        Raw(b.Value ? "true" : "false");
                        break;
                    case PS.PdfBooleanObject bo:
                        Raw(bo.Value ? "true" : "false");
                        break;
                    case PS.PdfInteger _:
                    case PS.PdfLongInteger _:
                    case PS.PdfIntegerObject _:
                    case PS.PdfLongIntegerObject _:
                        Raw(((long)PdfTypeBase.NumberOf(item).Value).ToString(CultureInfo.InvariantCulture));
                        break;
                    case PS.PdfReal _:
                    case PS.PdfRealObject _:
                        Raw(Real(PdfTypeBase.NumberOf(item).Value));
                        break;
                    case PS.PdfLiteral literal:
                        Raw(literal.Value);
                        break;
                    case PS.PdfRectangle rectangle:
                        Raw("[" + Real(rectangle.X1) + " " + Real(rectangle.Y1) + " " + Real(rectangle.X2) + " " + Real(rectangle.Y2) + "]");
                        break;
                    case PS.PdfNull _:
                    case PS.PdfNullObject _:
                        Raw("null");
                        break;
                    default:
                        Raw(item.ToString());
                        break;
                }
            }

            private void Reference(PSA.PdfReference reference) =>
                Raw(reference.ObjectNumber + " " + reference.GenerationNumber + " R");

            private void Dictionary(PS.PdfDictionary dictionary, bool withData)
            {
                PS.PdfDictionary.PdfStream stream = dictionary.Stream;
                byte[] data = stream == null ? null : Encryptor != null && withData ? Encryptor.Stream(stream.Value, dictionary) : stream.Value;
                Raw("<<");
                foreach (string key in dictionary.Elements.Keys)
                {
                    if (stream != null && key == "/Length")
                        continue;
                    if (WithoutRotation && key == "/Rotate" && dictionary.Elements.ContainsKey("/Type"))
                        continue;
                    PS.PdfItem value = dictionary.Elements[key];
                    if (value == null)
                        continue;
                    Raw(" ");
                    Name(key);
                    Raw(" ");
                    Item(value, false, false);
                }
                if (stream != null)
                    Raw(" /Length " + data.Length);
                Raw(" >>");
                if (stream != null && withData)
                {
                    Raw("\nstream\n");
                    _buffer.Write(data, 0, data.Length);
                    Raw("\nendstream");
                }
            }

            private void Name(string value)
            {
                var text = new StringBuilder("/");
                byte[] bytes = Encoding.UTF8.GetBytes(value.StartsWith("/", StringComparison.Ordinal) ? value.Substring(1) : value);
                foreach (byte b in bytes)
                {
                    if (b < 0x21 || b > 0x7E || "#()<>[]{}/%".IndexOf((char)b) >= 0)
                        text.Append('#').Append(b.ToString("X2"));
                    else
                        text.Append((char)b);
                }
                Raw(text.ToString());
            }

            private void String(string value, PS.PdfStringEncoding encoding, bool hex)
            {
                byte[] bytes;
                if (encoding == PS.PdfStringEncoding.Unicode)
                {
                    byte[] text = Encoding.BigEndianUnicode.GetBytes(value ?? "");
                    bytes = new byte[text.Length + 2];
                    bytes[0] = 0xFE;
                    bytes[1] = 0xFF;
                    Array.Copy(text, 0, bytes, 2, text.Length);
                }
                else
                {
                    bytes = (value ?? "").Select(ch => (byte)ch).ToArray();
                }

                if (Encryptor != null)
                {
                    bytes = Encryptor.String(bytes);
                    hex = true;
                }

                var literal = new StringBuilder();
                if (hex)
                {
                    literal.Append('<');
                    foreach (byte b in bytes)
                        literal.Append(b.ToString("X2"));
                    literal.Append('>');
                }
                else
                {
                    literal.Append('(');
                    foreach (byte b in bytes)
                    {
                        switch (b)
                        {
                            case (byte)'(': literal.Append("\\("); break;
                            case (byte)')': literal.Append("\\)"); break;
                            case (byte)'\\': literal.Append("\\\\"); break;
                            case (byte)'\n': literal.Append("\\n"); break;
                            case (byte)'\r': literal.Append("\\r"); break;
                            default:
                                if (b < 0x20 || b > 0x7E)
                                    literal.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                                else
                                    literal.Append((char)b);
                                break;
                        }
                    }
                    literal.Append(')');
                }
                Raw(literal.ToString());
            }

            private static string Real(double value)
            {
                if (Math.Abs(value - Math.Round(value)) < 1e-9 && Math.Abs(value) < 1e15)
                    return ((long)Math.Round(value)).ToString(CultureInfo.InvariantCulture);
                return value.ToString("0.######", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Encrypts what is written with the document's own standard security handler, as PDFsharp
        /// decrypted it on loading: the same key, from the password the document was loaded with.
        /// </summary>
        private sealed class Encryptor
        {
            private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;
            private static readonly ConditionalWeakTable<PdfDocument, Encryptor> Prepared = new ConditionalWeakTable<PdfDocument, Encryptor>();
            private static readonly Type HandlerType = typeof(PdfSharp.Pdf.Security.PdfStandardSecurityHandler);
            private static readonly MethodInfo EnterMethod = HandlerType.GetMethod("EnterObject", Internal);
            private static readonly MethodInfo LeaveMethod = HandlerType.GetMethod("LeaveObject", Internal);
            private static readonly MethodInfo StringMethod = HandlerType.GetMethod("EncryptString", Internal);
            private static readonly MethodInfo StreamMethod = HandlerType.GetMethod("EncryptStream", Internal);

            private readonly PdfSharp.Pdf.Security.PdfStandardSecurityHandler _handler;

            private Encryptor(PdfSharp.Pdf.Security.PdfStandardSecurityHandler handler)
            {
                _handler = handler;
            }

            public static Encryptor For(PdfDocument document)
            {
                if (!(PdfTypeBase.Resolve(document.Trailer.Elements["/Encrypt"]) is PS.PdfDictionary encrypt))
                    return null;
                lock (Prepared)
                {
                    if (Prepared.TryGetValue(document, out Encryptor prepared))
                        return prepared;
                    if (!(encrypt is PdfSharp.Pdf.Security.PdfStandardSecurityHandler handler))
                        throw new NotSupportedException("Only documents with the standard security handler can be saved encrypted.");
                    HandlerType.GetMethod("PrepareForReading", Internal).Invoke(handler, null);
                    HandlerType.GetMethod("ValidatePassword", Internal).Invoke(handler, new object[] { document.Password ?? "" });
                    prepared = new Encryptor(handler);
                    Prepared.Add(document, prepared);
                    return prepared;
                }
            }

            public bool IsEncryptionDictionary(PS.PdfObject pdfObject) => ReferenceEquals(pdfObject, _handler) ||
                pdfObject is PS.PdfDictionary dictionary && PdfTypeBase.TextOf(dictionary.Elements["/Type"]) == "XRef";

            public void Enter(PS.PdfObject pdfObject) => EnterMethod.Invoke(_handler, new object[] { pdfObject.Reference.ObjectID });

            public void Leave() => LeaveMethod.Invoke(_handler, null);

            public byte[] String(byte[] bytes)
            {
                var arguments = new object[] { (byte[])bytes.Clone() };
                StringMethod.Invoke(_handler, arguments);
                return (byte[])arguments[0];
            }

            public byte[] Stream(byte[] bytes, PS.PdfDictionary dictionary)
            {
                var arguments = new object[] { (byte[])bytes.Clone(), dictionary };
                StreamMethod.Invoke(_handler, arguments);
                return (byte[])arguments[0];
            }
        }
    }
}
