// Stands in for the maker's signing engine (IxnetecPDFSDK): repairs a file whose cross-reference
// can't be read, by finding its objects in the bytes and appending a cross-reference section and
// trailer that name them (the section written by the PDF stand-in's writer).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Patagames.Pdf;

namespace IxnetecPDFSDK
{
    internal static class CrossReference
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private static readonly Regex ObjectStart = new Regex(@"(?<![0-9])(\d{1,10})[ \t\r\n]+(\d{1,5})[ \t\r\n]+obj\b");
        private static readonly Regex Catalog = new Regex(@"/Type\s*/Catalog\b");

        /// <summary>
        /// The file followed by a complete cross-reference section for the objects found in it (the
        /// last one of each number wins, as with updates) and a trailer naming the last catalog and
        /// the last Info, Encrypt and ID entries written; null when no catalog is found.
        /// </summary>
        public static byte[] Rebuild(byte[] data)
        {
            string text = Latin1.GetString(data);
            var objects = new Dictionary<int, (long Offset, int Generation)>();
            string root = null;
            foreach (Match match in ObjectStart.Matches(text))
            {
                int number = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                int generation = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                objects[number] = (match.Index, generation);
                int end = text.IndexOf("endobj", match.Index + match.Length, System.StringComparison.Ordinal);
                if (end > 0 && Catalog.IsMatch(text.Substring(match.Index + match.Length, end - match.Index - match.Length)))
                    root = number + " " + generation + " R";
            }
            if (root == null)
                return null;

            int size = objects.Keys.Max() + 1;
            var section = new StringBuilder("\n" + ObjectWriter.CrossReferenceTable(objects, size));
            section.Append("trailer\n<< /Size ").Append(size).Append(" /Root ").Append(root);
            foreach (string pattern in new[] { @"/Info\s+\d+\s+\d+\s+R", @"/Encrypt\s+\d+\s+\d+\s+R", @"/ID\s*\[[^\]]*\]" })
            {
                Match last = Regex.Matches(text, pattern).Cast<Match>().LastOrDefault();
                if (last != null)
                    section.Append(' ').Append(last.Value);
            }
            long position = data.Length + 1;
            section.Append(" >>\nstartxref\n").Append(position).Append("\n%%EOF\n");

            var output = new MemoryStream();
            output.Write(data, 0, data.Length);
            byte[] tail = Latin1.GetBytes(section.ToString());
            output.Write(tail, 0, tail.Length);
            return output.ToArray();
        }
    }
}
