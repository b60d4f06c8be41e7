// Stands in for the Pdfium.Net SDK's surface: fonts and text objects, written as PDF font dictionaries and text operators.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using PS = PdfSharp.Pdf;

namespace Patagames.Pdf.Net
{
    /// <summary>A font dictionary of a document (simple TrueType fonts with WinAnsiEncoding).</summary>
    public class PdfFont
    {
        private PdfFont(PS.PdfDictionary dictionary)
        {
            FontDictionary = dictionary;
        }

        internal PS.PdfDictionary FontDictionary { get; }

        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(FontDictionary);

        public IntPtr Handle => HandleTable.Get(FontDictionary);

        /// <summary>Wraps a font dictionary of the document; anything else is not a font.</summary>
        public static PdfFont CreateFont(PdfDocument document, PdfTypeDictionary dictionary)
        {
            if (dictionary == null || dictionary.GetStringBy("Type") != "Font")
                throw new FontNotFoundException("The dictionary is not a font dictionary.");
            return new PdfFont(dictionary.Dictionary);
        }

        /// <summary>
        /// A font named after the system font: its face name and style, not embedded (system font
        /// files are not read here), so a viewer shows it with its own copy or a substitute.
        /// </summary>
        public static PdfFont CreateWindowsFont(PdfDocument document, LOGFONT logFont, bool isVertical, bool embed)
        {
            string face = new string((logFont.lfFaceName ?? "Arial").Where(ch => ch > ' ' && ch < 0x7F).ToArray());
            var font = new PS.PdfDictionary();
            font.Elements["/Type"] = new PS.PdfName("/Font");
            font.Elements["/Subtype"] = new PS.PdfName("/TrueType");
            font.Elements["/BaseFont"] = new PS.PdfName("/" + face + (logFont.lfItalic ? ",Italic" : ""));
            font.Elements["/Encoding"] = new PS.PdfName("/WinAnsiEncoding");
            document.Doc.Internals.AddObject(font);
            return new PdfFont(font);
        }

        /// <summary>
        /// Embeds a TrueType font program (FontFile2) with a descriptor read from its head, hhea and
        /// name tables.
        /// </summary>
        public static PdfFont CreateEmbeddedFont(PdfDocument document, byte[] fontData, FontCharSet charset, bool isVertical)
        {
            if (fontData == null || fontData.Length < 12)
                throw new FontNotFoundException("No TrueType font data.");
            TrueTypeInfo info = TrueTypeInfo.Read(fontData);

            var program = new PS.PdfDictionary();
            program.CreateStream(fontData);
            program.Elements["/Length1"] = new PS.PdfInteger(fontData.Length);
            document.Doc.Internals.AddObject(program);

            var descriptor = new PS.PdfDictionary();
            descriptor.Elements["/Type"] = new PS.PdfName("/FontDescriptor");
            descriptor.Elements["/FontName"] = new PS.PdfName("/" + info.Name);
            descriptor.Elements["/Flags"] = new PS.PdfInteger(32);
            descriptor.Elements["/FontBBox"] = new PS.PdfArray(null, info.BBox.Select(v => (PS.PdfItem)new PS.PdfInteger(v)).ToArray());
            descriptor.Elements["/ItalicAngle"] = new PS.PdfInteger(0);
            descriptor.Elements["/Ascent"] = new PS.PdfInteger(info.Ascent);
            descriptor.Elements["/Descent"] = new PS.PdfInteger(info.Descent);
            descriptor.Elements["/CapHeight"] = new PS.PdfInteger(info.Ascent);
            descriptor.Elements["/StemV"] = new PS.PdfInteger(80);
            descriptor.Elements["/FontFile2"] = program.Reference;
            document.Doc.Internals.AddObject(descriptor);

            var font = new PS.PdfDictionary();
            font.Elements["/Type"] = new PS.PdfName("/Font");
            font.Elements["/Subtype"] = new PS.PdfName("/TrueType");
            font.Elements["/BaseFont"] = new PS.PdfName("/" + info.Name);
            font.Elements["/Encoding"] = new PS.PdfName("/WinAnsiEncoding");
            font.Elements["/FontDescriptor"] = descriptor.Reference;
            document.Doc.Internals.AddObject(font);
            return new PdfFont(font);
        }

        private sealed class TrueTypeInfo
        {
            public string Name = "EmbeddedFont";
            public int[] BBox = { 0, -250, 1000, 1000 };
            public int Ascent = 880;
            public int Descent = -250;

            public static TrueTypeInfo Read(byte[] data)
            {
                var info = new TrueTypeInfo();
                try
                {
                    int tables = U16(data, 4);
                    int head = -1, hhea = -1, name = -1;
                    for (int i = 0; i < tables; i++)
                    {
                        int record = 12 + 16 * i;
                        string tag = Encoding.ASCII.GetString(data, record, 4);
                        int offset = (int)U32(data, record + 8);
                        if (tag == "head") head = offset;
                        else if (tag == "hhea") hhea = offset;
                        else if (tag == "name") name = offset;
                    }
                    double scale = 1.0;
                    if (head >= 0)
                    {
                        int unitsPerEm = U16(data, head + 18);
                        scale = unitsPerEm > 0 ? 1000.0 / unitsPerEm : 1.0;
                        info.BBox = new[] { S16(data, head + 36), S16(data, head + 38), S16(data, head + 40), S16(data, head + 42) }
                            .Select(v => (int)Math.Round(v * scale)).ToArray();
                    }
                    if (hhea >= 0)
                    {
                        info.Ascent = (int)Math.Round(S16(data, hhea + 4) * scale);
                        info.Descent = (int)Math.Round(S16(data, hhea + 6) * scale);
                    }
                    if (name >= 0)
                        info.Name = PostScriptName(data, name) ?? info.Name;
                }
                catch (IndexOutOfRangeException)
                {
                    // A truncated table leaves the defaults in place.
                }
                return info;
            }

            private static string PostScriptName(byte[] data, int table)
            {
                int count = U16(data, table + 2);
                int strings = table + U16(data, table + 4);
                for (int i = 0; i < count; i++)
                {
                    int record = table + 6 + 12 * i;
                    int platform = U16(data, record);
                    if (U16(data, record + 6) != 6)
                        continue;
                    int length = U16(data, record + 8);
                    int offset = strings + U16(data, record + 10);
                    string value = platform == 3 || platform == 0
                        ? Encoding.BigEndianUnicode.GetString(data, offset, length)
                        : Encoding.ASCII.GetString(data, offset, length);
                    value = new string(value.Where(ch => ch > ' ' && ch < 0x7F && "()<>[]{}/%#".IndexOf(ch) < 0).ToArray());
                    if (value.Length > 0)
                        return value;
                }
                return null;
            }

            private static int U16(byte[] d, int i) => (d[i] << 8) | d[i + 1];

            private static short S16(byte[] d, int i) => (short)U16(d, i);

            private static uint U32(byte[] d, int i) => (uint)((d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]);
        }
    }

    /// <summary>A line of text in a font and size at a position, as page content draws it.</summary>
    public class PdfTextObject
    {
        private PdfTextObject(string text, float x, float y, PdfFont font, float fontSize)
        {
            Text = text ?? "";
            X = x;
            Y = y;
            Font = font;
            FontSize = fontSize;
        }

        public static PdfTextObject Create(string text, float x, float y, PdfFont font, float fontSize) =>
            new PdfTextObject(text, x, y, font, fontSize);

        public FS_COLOR FillColor { get; set; } = new FS_COLOR(255, 0, 0, 0);

        public float CharSpacing { get; set; }

        internal string Text { get; }
        internal float X { get; }
        internal float Y { get; }
        internal PdfFont Font { get; }
        internal float FontSize { get; }

        /// <summary>Text operators drawing the object through the given matrix, with the font named fontName.</summary>
        internal string Content(string fontName, FS_MATRIX matrix)
        {
            var content = new StringBuilder();
            content.Append("BT\n/").Append(fontName).Append(' ').Append(Num(FontSize)).Append(" Tf\n");
            if (CharSpacing != 0)
                content.Append(Num(CharSpacing)).Append(" Tc\n");
            content.Append(Num(FillColor.R / 255f)).Append(' ').Append(Num(FillColor.G / 255f)).Append(' ')
                .Append(Num(FillColor.B / 255f)).Append(" rg\n");
            content.Append(string.Join(" ", new[] { matrix.a, matrix.b, matrix.c, matrix.d, matrix.e, matrix.f }.Select(Num))).Append(" Tm\n(");
            foreach (char ch in Text)
            {
                char shown = ch < 0x100 ? ch : '?';
                if (shown == '(' || shown == ')' || shown == '\\')
                    content.Append('\\');
                content.Append(shown < 0x20 || shown > 0x7E ? "\\" + Convert.ToString(shown, 8).PadLeft(3, '0') : shown.ToString());
            }
            content.Append(") Tj\nET\n");
            return content.ToString();
        }

        internal static string Num(float value) => value.ToString("0.####", CultureInfo.InvariantCulture);
    }
}
