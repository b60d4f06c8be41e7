/*
 * Builds throwaway PDFs with PDFsharp for the IDML tests. Create adds blank pages and, when names
 * are given, one signature widget per name on the first page. Each widget is listed both in the
 * page's /Annots and in the AcroForm's /Fields, and a placeholder signature value is added when
 * signed is set. Optional XMP packets are stored as metadata streams on the catalog and the first
 * page, and the file is saved under a random name. Packet produces the XMP text for those streams,
 * tagged with a packet level, and MetadataStream wraps that text as an uncompressed /Metadata
 * stream.
 */
using System;
using System.IO;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using XmpCore;
using XmpCore.Options;

namespace IDML.Tests
{
    /// <summary>
    /// Makes the PDFs the tests work on, with PDFsharp: blank pages, signature fields on the first
    /// page, and optionally XMP packets already stored (uncompressed) on the catalog and first page.
    /// </summary>
    internal static class TestPdf
    {
        /// <summary>
        /// Registered with the prefix "wgss:" in Packet; RulesTests writes its property paths with
        /// that prefix, so the two must match.
        /// </summary>
        public const string Namespace = "http://cytadex.com/barbera/1.0/";

        /// <summary>
        /// pageCount must be at least one, because the first page is always taken for the widgets
        /// and the page metadata.
        /// </summary>
        public static string Create(string folder, int pageCount, string[] fieldNames = null, bool signed = false,
            string catalogXmp = null, string firstPageXmp = null)
        {
            var doc = new PdfDocument();
            // Keeps every stream uncompressed, the metadata streams included.
            doc.Options.NoCompression = true;
            for (int i = 0; i < pageCount; i++)
                doc.AddPage();
            PdfPage first = doc.Pages[0];

            if (fieldNames != null)
            {
                var annots = new PdfArray(doc);
                var fields = new PdfArray(doc);
                // Fields are stacked downward, each 200 wide from x 72: the first spans y 650 to
                // 700 and the second spans y 550 to 600.
                float top = 700;
                foreach (string name in fieldNames)
                {
                    var widget = new PdfDictionary(doc);
                    widget.Elements["/Type"] = new PdfName("/Annot");
                    widget.Elements["/Subtype"] = new PdfName("/Widget");
                    widget.Elements["/FT"] = new PdfName("/Sig");
                    widget.Elements["/T"] = new PdfString(name);
                    widget.Elements["/Rect"] = new PdfArray(doc, new PdfReal(72), new PdfReal(top - 50), new PdfReal(272), new PdfReal(top));
                    // 4 is the PDF Print annotation flag.
                    widget.Elements["/F"] = new PdfInteger(4);
                    widget.Elements["/P"] = first.Reference;
                    if (signed)
                    {
                        var value = new PdfDictionary(doc);
                        value.Elements["/Type"] = new PdfName("/Sig");
                        value.Elements["/Filter"] = new PdfName("/Adobe.PPKLite");
                        value.Elements["/Contents"] = new PdfString("placeholder for the signature bytes");
                        // AddObject gives the dictionary its indirect reference, so it has to run
                        // before value.Reference is read.
                        doc.Internals.AddObject(value);
                        widget.Elements["/V"] = value.Reference;
                    }
                    doc.Internals.AddObject(widget);
                    annots.Elements.Add(widget.Reference);
                    // The same reference goes into /Annots and /Fields, so each widget serves as
                    // both the annotation and the form field.
                    fields.Elements.Add(widget.Reference);
                    top -= 100;
                }
                first.Elements["/Annots"] = annots;
                var acroForm = new PdfDictionary(doc);
                acroForm.Elements["/Fields"] = fields;
                if (signed)
                    acroForm.Elements["/SigFlags"] = new PdfInteger(3);
                doc.Internals.AddObject(acroForm);
                doc.Internals.Catalog.Elements["/AcroForm"] = acroForm.Reference;
            }

            if (catalogXmp != null)
                doc.Internals.Catalog.Elements["/Metadata"] = MetadataStream(doc, catalogXmp);
            if (firstPageXmp != null)
                first.Elements["/Metadata"] = MetadataStream(doc, firstPageXmp);

            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".pdf");
            doc.Save(path);
            return path;
        }

        /// <summary>An XMP packet made with XmpCore as 005 serializes its own, at the given level.</summary>
        public static string Packet(string level, Action<IXmpMeta> fill)
        {
            XmpMetaFactory.SchemaRegistry.RegisterNamespace(Namespace, "wgss:");
            IXmpMeta xmp = XmpMetaFactory.Create();
            // Every packet gets PacketType/level set to the given level, such as "document" or
            // "page"; an empty fill therefore leaves a packet holding only that field.
            xmp.SetStructField(Namespace, "PacketType", Namespace, "level", level);
            fill(xmp);
            // Written without the x:xmpmeta wrapper and in compact RDF form.
            return XmpMetaFactory.SerializeToString(xmp, new SerializeOptions { OmitXmpMetaElement = true, UseCompactFormat = true });
        }

        private static PdfReference MetadataStream(PdfDocument doc, string xmp)
        {
            var metadata = new PdfDictionary(doc);
            metadata.Elements["/Type"] = new PdfName("/Metadata");
            metadata.Elements["/Subtype"] = new PdfName("/XML");
            // Stored as 005 stores its packets: from the first '<', without the serializer's byte order mark.
            metadata.CreateStream(Encoding.UTF8.GetBytes(xmp.TrimStart('\uFEFF')));
            // The stream needs an indirect reference before it can be returned for use in
            // /Metadata.
            doc.Internals.AddObject(metadata);
            return metadata.Reference;
        }
    }
}
