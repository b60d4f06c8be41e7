// Stands in for the Pdfium.Net SDK's surface: page text, its characters and their positions, handed on to PdfPig.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.Wrappers;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;

namespace Patagames.Pdf.Net.Wrappers
{
    /// <summary>
    /// The characters of a page in content order, as PdfPig reads them from the document's current
    /// bytes. A space is inserted where a gap separates words, and "\r\n" where a new line starts.
    /// Positions are in page space.
    /// </summary>
    public class PdfText
    {
        private readonly PdfPage _page;
        private List<TextChar> _chars;

        internal PdfText(PdfPage page)
        {
            _page = page;
        }

        internal struct TextChar
        {
            public char Char;
            public FS_RECTF Box;
        }

        private List<TextChar> Chars => _chars ?? (_chars = Read());

        internal string All => new string(Chars.Select(c => c.Char).ToArray());

        public int CountChars => Chars.Count;

        public string GetText(int startIndex, int count)
        {
            startIndex = Math.Max(0, startIndex);
            count = Math.Max(0, Math.Min(count, Chars.Count - startIndex));
            return new string(Chars.Skip(startIndex).Take(count).Select(c => c.Char).ToArray());
        }

        /// <summary>The first match at or after startIndex, or null when there is none.</summary>
        public PdfFind Find(string findWhat, FindFlags flags, int startIndex)
        {
            int index = PdfFind.Next(this, findWhat, flags, Math.Max(0, startIndex));
            return index < 0 ? null : new PdfFind(this, findWhat, flags, index);
        }

        /// <summary>The boxes of the characters, joined into one rectangle for each line they run over.</summary>
        internal IList<FS_RECTF> Rects(int startIndex, int count)
        {
            var rects = new List<FS_RECTF>();
            FS_RECTF? line = null;
            foreach (TextChar c in Chars.Skip(startIndex).Take(count))
            {
                if (c.Char == '\r' || c.Char == '\n')
                {
                    if (line.HasValue)
                        rects.Add(line.Value);
                    line = null;
                    continue;
                }
                if (c.Box.Width <= 0 && c.Box.Height <= 0)
                    continue;
                if (line.HasValue && SameLine(line.Value, c.Box))
                {
                    FS_RECTF r = line.Value;
                    line = new FS_RECTF(Math.Min(r.left, c.Box.left), Math.Max(r.top, c.Box.top), Math.Max(r.right, c.Box.right), Math.Min(r.bottom, c.Box.bottom));
                }
                else
                {
                    if (line.HasValue)
                        rects.Add(line.Value);
                    line = c.Box;
                }
            }
            if (line.HasValue)
                rects.Add(line.Value);
            return rects;
        }

        private static bool SameLine(FS_RECTF a, FS_RECTF b)
        {
            float overlap = Math.Min(a.top, b.top) - Math.Max(a.bottom, b.bottom);
            return overlap > 0.5f * Math.Min(a.Height, b.Height);
        }

        private List<TextChar> Read()
        {
            var chars = new List<TextChar>();
            Page page = _page.Document.TextDocument.GetPage(_page.PageIndex + 1);
            Letter previous = null;
            foreach (Letter letter in page.Letters)
            {
                if (string.IsNullOrEmpty(letter.Value))
                    continue;
                FS_RECTF box = BoxOf(letter.BoundingBox);
                if (previous != null)
                {
                    double size = Math.Max(SizeOf(previous), SizeOf(letter));
                    bool newLine = Math.Abs(letter.StartBaseLine.Y - previous.EndBaseLine.Y) > 0.5 * size ||
                                   letter.StartBaseLine.X < previous.StartBaseLine.X - size;
                    if (newLine)
                    {
                        var end = new FS_RECTF(previous.EndBaseLine.X, previous.EndBaseLine.Y, previous.EndBaseLine.X, previous.EndBaseLine.Y);
                        chars.Add(new TextChar { Char = '\r', Box = end });
                        chars.Add(new TextChar { Char = '\n', Box = end });
                    }
                    else if (letter.StartBaseLine.X - previous.EndBaseLine.X > 0.15 * size &&
                             !char.IsWhiteSpace(previous.Value[previous.Value.Length - 1]) && !char.IsWhiteSpace(letter.Value[0]))
                    {
                        var gap = new FS_RECTF(previous.EndBaseLine.X, box.top, letter.StartBaseLine.X, box.bottom);
                        chars.Add(new TextChar { Char = ' ', Box = gap });
                    }
                }
                foreach (char ch in letter.Value)
                    chars.Add(new TextChar { Char = ch, Box = box });
                previous = letter;
            }
            return chars;
        }

        private static double SizeOf(Letter letter)
        {
            double size = letter.PointSize;
            if (size <= 0)
                size = letter.BoundingBox.Height;
            return size > 0 ? size : 1;
        }

        private static FS_RECTF BoxOf(PdfRectangle r)
        {
            double[] xs = { r.BottomLeft.X, r.BottomRight.X, r.TopLeft.X, r.TopRight.X };
            double[] ys = { r.BottomLeft.Y, r.BottomRight.Y, r.TopLeft.Y, r.TopRight.Y };
            return new FS_RECTF(xs.Min(), ys.Max(), xs.Max(), ys.Min());
        }
    }

    /// <summary>The rectangles found text covers on the page, one for each line.</summary>
    public class PdfTextInfo
    {
        internal PdfTextInfo(IList<FS_RECTF> rects)
        {
            Rects = rects;
        }

        public IList<FS_RECTF> Rects { get; }
    }
}

namespace Patagames.Pdf.Net
{
    /// <summary>A search over a page's text, standing on one match.</summary>
    public class PdfFind
    {
        private readonly PdfText _text;
        private readonly string _findWhat;
        private readonly FindFlags _flags;

        internal PdfFind(PdfText text, string findWhat, FindFlags flags, int index)
        {
            _text = text;
            _findWhat = findWhat;
            _flags = flags;
            CharIndex = index;
            CharsCount = findWhat.Length;
        }

        public int CharIndex { get; private set; }

        public int CharsCount { get; }

        public PdfTextInfo FoundText => new PdfTextInfo(_text.Rects(CharIndex, CharsCount));

        /// <summary>Moves to the next match; false (staying put) when there is none.</summary>
        public bool FindNext()
        {
            // The next search always starts one character after the current match, whatever the
            // flags, so overlapping matches are found. Pdfium does this only when its consecutive
            // flag is set; otherwise it resumes past the end of the current match.
            int index = Next(_text, _findWhat, _flags, CharIndex + 1);
            if (index < 0)
                return false;
            CharIndex = index;
            return true;
        }

        /// <summary>Moves to the previous match; false (staying put) when there is none.</summary>
        public bool FindPrev()
        {
            string all = _text.All;
            for (int index = Math.Min(CharIndex - 1, all.Length - _findWhat.Length); index >= 0; index--)
            {
                if (string.Compare(all, index, _findWhat, 0, _findWhat.Length, Comparison(_flags)) == 0 &&
                    IsWholeWordMatch(all, index, _findWhat.Length, _flags))
                {
                    CharIndex = index;
                    return true;
                }
            }
            return false;
        }

        internal static int Next(PdfText text, string findWhat, FindFlags flags, int startIndex)
        {
            if (string.IsNullOrEmpty(findWhat))
                return -1;
            string all = text.All;
            for (int from = startIndex; from < all.Length;)
            {
                int index = all.IndexOf(findWhat, from, Comparison(flags));
                if (index < 0)
                    return -1;
                if (IsWholeWordMatch(all, index, findWhat.Length, flags))
                    return index;
                from = index + 1;
            }
            return -1;
        }

        private static StringComparison Comparison(FindFlags flags) =>
            (flags & FindFlags.MatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        private static bool IsWholeWordMatch(string all, int index, int length, FindFlags flags)
        {
            if ((flags & FindFlags.MatchWholeWord) == 0)
                return true;
            bool before = index == 0 || !char.IsLetterOrDigit(all[index - 1]);
            bool after = index + length >= all.Length || !char.IsLetterOrDigit(all[index + length]);
            return before && after;
        }
    }
}
