using System.IO;
using System.Text;
using Ixnetec.SignPro.Models;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using PS = PdfSharp.Pdf;

namespace SignProServices.Tests
{
    /// <summary>
    /// Makes the PDFs the tests work on with PDFsharp: Letter pages, each with lines of Helvetica
    /// text at the given positions; and opens them as the program does, with a form-fill object.
    /// </summary>
    internal static class TestPdf
    {
        /// <summary>One entry per page: (x, y, text) lines.</summary>
        public static byte[] Create(params (float X, float Y, string Text)[][] pages)
        {
            var doc = new PS.PdfDocument();
            doc.Options.NoCompression = true;
            var font = new PS.PdfDictionary(doc);
            font.Elements["/Type"] = new PS.PdfName("/Font");
            font.Elements["/Subtype"] = new PS.PdfName("/Type1");
            font.Elements["/BaseFont"] = new PS.PdfName("/Helvetica");
            font.Elements["/Encoding"] = new PS.PdfName("/WinAnsiEncoding");
            doc.Internals.AddObject(font);

            foreach (var lines in pages)
            {
                PS.PdfPage page = doc.AddPage();
                var fonts = new PS.PdfDictionary(doc);
                fonts.Elements["/F1"] = font.Reference;
                var resources = new PS.PdfDictionary(doc);
                resources.Elements["/Font"] = fonts;
                page.Elements["/Resources"] = resources;

                var content = new StringBuilder();
                foreach (var line in lines)
                    content.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "BT /F1 12 Tf {0} {1} Td ({2}) Tj ET\n", line.X, line.Y, line.Text);
                var stream = new PS.PdfDictionary(doc);
                stream.CreateStream(Encoding.ASCII.GetBytes(content.ToString()));
                doc.Internals.AddObject(stream);
                page.Elements["/Contents"] = stream.Reference;
            }

            var output = new MemoryStream();
            doc.Save(output);
            return output.ToArray();
        }

        /// <summary>A document of that many pages without text.</summary>
        public static byte[] Blank(int pageCount)
        {
            var pages = new (float, float, string)[pageCount][];
            for (int i = 0; i < pageCount; i++)
                pages[i] = new (float, float, string)[0];
            return Create(pages);
        }

        public static PdfDocumentModel Open(byte[] pdf, bool isSigned = false) =>
            new PdfDocumentModel(PdfDocument.Load(new MemoryStream(pdf), new PdfForms()), null, isSigned);

        /// <summary>Saves the document whole and opens what was written.</summary>
        public static PdfDocumentModel SaveAndReopen(PdfDocumentModel model)
        {
            var output = new MemoryStream();
            model.Document.Save(output, SaveFlags.NoIncremental);
            return Open(output.ToArray(), model.IsSigned);
        }

        public static string WriteFile(byte[] pdf)
        {
            string path = Path.Combine(Path.GetTempPath(), "signpro-tests-" + System.Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(path, pdf);
            return path;
        }
    }
}
