using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Primitives;
using Ixnetec.SignPro.Services.Annotations;
using Ixnetec.SignPro.Services.Exceptions;
using Xunit;
using Rect = System.Windows.Rect;

namespace SignProServices.Tests
{
    public class AnnotationTests
    {
        private static int AnnotationCount(PdfDocumentModel model, int page) =>
            model.Document.Pages[page].Dictionary.ContainsKey("Annots") ? model.Document.Pages[page].Annots.Count() : 0;

        [Fact]
        public void NotesAreCreatedLoadedUpdatedAndDeletedWithTheirPopups()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(2));
            var service = new PdfiumNoteAnnotationService();

            NoteAnnotationModel first = service.CreateEmpty(1, new System.Windows.Point(100, 500), model.Document);
            NoteAnnotationModel second = service.CreateEmpty(1, new System.Windows.Point(300, 500), model.Document);
            Assert.Equal(new Rect(90, 490, 20, 20), first.Rect);
            Assert.Equal(4, AnnotationCount(model, 1));

            second.Content = "Please check the date";
            service.UpdateNoteAnnotationByIndex(second, 1, model.Document);
            model = TestPdf.SaveAndReopen(model);
            List<NoteAnnotationModel> notes = service.LoadAnnotations(model.Document).ToList();
            Assert.Equal(new[] { "", "Please check the date" }, notes.Select(n => n.Content).ToArray());
            Assert.All(notes, n => Assert.Equal(1, n.PageIndex));

            service.DeleteNoteAnnotationByIndex(notes[0], 0, model.Document);
            model = TestPdf.SaveAndReopen(model);
            Assert.Equal("Please check the date", service.LoadAnnotations(model.Document).Single().Content);
            Assert.Equal(2, AnnotationCount(model, 1));

            service.DeleteNoteAnnotationByIndex(notes[1], 0, model.Document);
            Assert.False(model.Document.Pages[1].Dictionary.ContainsKey("Annots"));
        }

        private static TextMarkupAnnotationInfo Markup(AnnotationType type, double y) => new TextMarkupAnnotationInfo
        {
            Type = type,
            PageIndex = 0,
            Rect = new Rect(72, y, 100, 12),
            Quadrilaterals = new List<Quadrilateral> { new Quadrilateral { X1 = 72, Y1 = y + 12, X2 = 172, Y2 = y + 12, X3 = 72, Y3 = y, X4 = 172, Y4 = y } }
        };

        [Fact]
        public void TextMarkupsAreAddedLoadedAndRemovedByTheirIndexWithinTheirType()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Create(new[] { (72f, 700f, "Some text to mark") }));
            var service = new PdfiumTextMarkupAnnotationService();

            service.AddMarkup(Markup(AnnotationType.Highlight, 700), model.Document);
            service.AddMarkup(Markup(AnnotationType.Underline, 650), model.Document);
            service.AddMarkup(Markup(AnnotationType.Highlight, 600), model.Document);
            model = TestPdf.SaveAndReopen(model);

            List<TextMarkupAnnotationInfo> markups = service.LoadMarkups(model.Document).ToList();
            Assert.Equal(new[] { AnnotationType.Highlight, AnnotationType.Underline, AnnotationType.Highlight }, markups.Select(m => m.Type).ToArray());
            Assert.Equal(712, markups[0].Quadrilaterals.Single().Y1);
            Assert.Equal(new Rect(72, 650, 100, 12), markups[1].Rect);
            // The highlight takes its colour (yellow) from the resources; other markups are black.
            Assert.Equal(new[] { 1f, 1f, 0f }, model.Document.Pages[0].Annots.First().Dictionary["C"].As<Patagames.Pdf.Net.BasicTypes.PdfTypeArray>().Select(c => c.As<Patagames.Pdf.Net.BasicTypes.PdfTypeNumber>().FloatValue).ToArray());

            service.RemoveMarkup(markups[2], model.Document, 1);
            Assert.Equal(new[] { 700.0, 650.0 }, service.LoadMarkups(model.Document).Select(m => m.Rect.Y).ToArray());
        }

        [Fact]
        public void AMarkupWithoutQuadrilateralsIsRefused()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));
            TextMarkupAnnotationInfo markup = Markup(AnnotationType.StrikeOut, 700);
            markup.Quadrilaterals.Clear();

            Assert.Throws<ArgumentException>(() => new PdfiumTextMarkupAnnotationService().AddMarkup(markup, model.Document));
        }

        [Fact]
        public void InkIsDrawnIntoAnAppearanceLoadedAndDeleted()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));
            var service = new PdfiumInkAnnotationService();
            var points = new List<PenPointModel>
            {
                new PenPointModel { X = 100, Y = 200, P = 0.5f },
                new PenPointModel { X = 150, Y = 260, P = 0.8f },
                new PenPointModel { X = 200, Y = 210, P = 0.4f }
            };

            InkAnnotationModel created = service.Create(model.Document, 0, "Signer", 2f, Color.Blue, points);
            Assert.Equal(new Rect(94, 194, 112, 72), created.Rect);
            model = TestPdf.SaveAndReopen(model);

            InkAnnotationModel loaded = service.LoadAnnotations(model.Document).Single();
            Assert.Equal(new[] { 100f, 200f, 150f, 260f, 200f, 210f }, loaded.PenData.SelectMany(p => new[] { p.X, p.Y }).ToArray());
            var appearance = model.Document.Pages[0].Annots.Single().Dictionary["AP"].As<Patagames.Pdf.Net.BasicTypes.PdfTypeDictionary>()["N"]
                .As<Patagames.Pdf.Net.BasicTypes.PdfTypeStream>();
            var strokes = appearance.Dictionary["Resources"].As<Patagames.Pdf.Net.BasicTypes.PdfTypeDictionary>()["XObject"]
                .As<Patagames.Pdf.Net.BasicTypes.PdfTypeDictionary>()["AnnotForm"].As<Patagames.Pdf.Net.BasicTypes.PdfTypeStream>();
            string drawn = System.Text.Encoding.ASCII.GetString(strokes.DecodedData);
            Assert.Contains(" m\n", drawn);
            Assert.Contains("0 0 1 RG", drawn);

            service.DeleteInkAnnotationByIndex(model.Document, loaded, 0);
            Assert.Empty(service.LoadAnnotations(model.Document));
            Assert.False(model.Document.Pages[0].Dictionary.ContainsKey("Annots"));
        }

        [Fact]
        public void InkAfterAnAnnotationWithoutSubtypeIsDeleted()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));
            var annots = Patagames.Pdf.Net.BasicTypes.PdfTypeArray.Create();
            var withoutSubtype = Patagames.Pdf.Net.BasicTypes.PdfTypeDictionary.Create();
            withoutSubtype.SetNameAt("Type", "Annot");
            annots.Add(withoutSubtype);
            model.Document.Pages[0].Dictionary.SetAt("Annots", annots);
            var service = new PdfiumInkAnnotationService();
            InkAnnotationModel ink = service.Create(model.Document, 0, "Signer", 2f, Color.Blue,
                new List<PenPointModel> { new PenPointModel { X = 100, Y = 200 }, new PenPointModel { X = 150, Y = 260 } });

            service.DeleteInkAnnotationByIndex(model.Document, ink, 0);

            Assert.Empty(service.LoadAnnotations(model.Document));
            Assert.Equal(1, AnnotationCount(model, 0));
        }

        [Fact]
        public void InkWithoutPointsIsRefused()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));

            Assert.ThrowsAny<ArgumentException>(() => new PdfiumInkAnnotationService().Create(model.Document, 0, "Signer", 2f, Color.Blue, new List<PenPointModel>()));
        }
    }
}
