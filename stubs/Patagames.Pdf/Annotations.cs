// Stands in for the Pdfium.Net SDK's surface: a page's annotations, and watermark annotations drawn with a text object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using PS = PdfSharp.Pdf;

namespace Patagames.Pdf.Net.Annotations
{
    /// <summary>An annotation dictionary.</summary>
    public class PdfAnnotation
    {
        internal PdfAnnotation(PS.PdfDictionary dictionary)
        {
            AnnotationDictionary = dictionary;
        }

        internal PS.PdfDictionary AnnotationDictionary { get; }

        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(AnnotationDictionary);
    }

    /// <summary>The entries of a page's Annots array.</summary>
    public class PdfAnnotationCollection : IEnumerable<PdfAnnotation>
    {
        private readonly PdfPage _page;

        internal PdfAnnotationCollection(PdfPage page)
        {
            _page = page;
        }

        private PS.PdfArray Annots => PdfTypeBase.Resolve(_page.PageDictionary.Elements["/Annots"]) as PS.PdfArray;

        private List<PdfAnnotation> Items =>
            Annots?.Elements.Select(PdfTypeBase.Resolve).OfType<PS.PdfDictionary>().Select(d => new PdfAnnotation(d)).ToList()
            ?? new List<PdfAnnotation>();

        public PdfAnnotation this[int index] => Items[index];

        /// <summary>Makes the annotation an indirect object, points it at the page (P) and appends it to Annots.</summary>
        public void Add(PdfAnnotation annotation)
        {
            PS.PdfArray annots = Annots;
            if (annots == null)
            {
                _page.CreateAnnotations();
                annots = Annots;
            }
            PS.PdfDictionary dictionary = annotation.AnnotationDictionary;
            if (!dictionary.IsIndirect)
                _page.Document.Doc.Internals.AddObject(dictionary);
            if (_page.PageDictionary.IsIndirect)
                dictionary.Elements["/P"] = _page.PageDictionary.Reference;
            annots.Elements.Add(dictionary.Reference);
        }

        public IEnumerator<PdfAnnotation> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A Watermark annotation over the whole page whose appearance draws the text object, turned by
    /// angle degrees and scaled, from the chosen corner (plus x, y), with the fill colour's alpha.
    /// </summary>
    public class PdfWatermarkAnnotation : PdfAnnotation
    {
        public PdfWatermarkAnnotation(PdfPage page, PdfTextObject textObject, PdfContentAlignment alignment,
            float x, float y, float angle, float scale, bool print, bool view)
            : base(new PS.PdfDictionary())
        {
            PS.PdfDocument doc = page.Document.Doc;
            FS_RECTF box = PdfPage.Box(page.PageDictionary);
            PS.PdfDictionary annotation = AnnotationDictionary;
            annotation.Elements["/Type"] = new PS.PdfName("/Annot");
            annotation.Elements["/Subtype"] = new PS.PdfName("/Watermark");
            annotation.Elements["/Rect"] = new PS.PdfArray(null, new PS.PdfReal(box.left), new PS.PdfReal(box.bottom), new PS.PdfReal(box.right), new PS.PdfReal(box.top));
            annotation.Elements["/F"] = new PS.PdfInteger((print ? (int)AnnotationFlags.Print : 0) | (view ? 0 : 32));

            double radians = angle * Math.PI / 180;
            bool fromTop = alignment == PdfContentAlignment.TopLeft;
            float cos = (float)Math.Cos(radians) * scale;
            float sin = (float)(fromTop ? -Math.Sin(radians) : Math.Sin(radians)) * scale;
            // From the bottom corner the glyphs lean back over the left edge by their height times sin(angle).
            float originX = box.left + x + textObject.X + (fromTop ? 0 : Math.Max(0, textObject.FontSize * sin));
            float originY = fromTop ? box.top - y - textObject.Y - textObject.FontSize * scale : box.bottom + y + textObject.Y;
            var matrix = new FS_MATRIX(cos, sin, -sin, cos, originX, originY);

            var content = new StringBuilder("q\n/GS0 gs\n");
            content.Append(textObject.Content("F0", matrix));
            content.Append("Q\n");

            var graphicsState = new PS.PdfDictionary();
            float alpha = textObject.FillColor.A / 255f;
            graphicsState.Elements["/Type"] = new PS.PdfName("/ExtGState");
            graphicsState.Elements["/ca"] = new PS.PdfReal(alpha);
            graphicsState.Elements["/CA"] = new PS.PdfReal(alpha);

            var fonts = new PS.PdfDictionary();
            if (textObject.Font != null)
            {
                if (!textObject.Font.FontDictionary.IsIndirect)
                    doc.Internals.AddObject(textObject.Font.FontDictionary);
                fonts.Elements["/F0"] = textObject.Font.FontDictionary.Reference;
            }
            var states = new PS.PdfDictionary();
            states.Elements["/GS0"] = graphicsState;
            var resources = new PS.PdfDictionary();
            resources.Elements["/Font"] = fonts;
            resources.Elements["/ExtGState"] = states;

            var appearance = new PS.PdfDictionary();
            appearance.CreateStream(Encoding.ASCII.GetBytes(content.ToString()));
            appearance.Elements["/Type"] = new PS.PdfName("/XObject");
            appearance.Elements["/Subtype"] = new PS.PdfName("/Form");
            appearance.Elements["/BBox"] = annotation.Elements["/Rect"];
            appearance.Elements["/Resources"] = resources;
            doc.Internals.AddObject(appearance);

            var appearances = new PS.PdfDictionary();
            appearances.Elements["/N"] = appearance.Reference;
            annotation.Elements["/AP"] = appearances;
        }
    }
}
