using System.Collections.Generic;
using System.Linq;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Services.Rotation;
using Ixnetec.SignPro.Services.Search;
using Ixnetec.SignPro.Services.Watermark;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Xunit;

namespace SignProServices.Tests
{
    public class PageTests
    {
        [Fact]
        public void RotatingPagesTurnsThemClockwiseAndIsSaved()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(3));
            var service = new PdfiumPageRotationService();

            service.RotateAllPagesClockwise(model.Document, Rotate.Rotate90);
            service.RotatePageClockwise(model.Document, 1, Rotate.Rotate270);
            service.RotatePageRangeClockwise(model.Document, new List<int> { 2, 7 }, Rotate.Rotate180);

            PdfDocumentModel saved = TestPdf.SaveAndReopen(model);
            Assert.Equal(new[] { PageRotate.Rotate90, PageRotate.Normal, PageRotate.Rotate270 },
                saved.Document.Pages.Select(p => p.Rotation).ToArray());
        }

        private static (PdfSearchService Service, List<string> Events) Searcher(PdfDocument document)
        {
            var events = new List<string>();
            var service = new PdfSearchService();
            service.Initialize(document);
            service.TextFound += (s, e) => events.Add($"found {e.PageIndex} {(e.TextBound.X < 200 ? "left" : "right")}");
            service.NothingFound += (s, e) => events.Add("nothing");
            service.DocumentEndReached += (s, e) => events.Add("end");
            return (service, events);
        }

        [Fact]
        public void SearchFindsEachOccurrenceInPageOrderThenReportsTheEnd()
        {
            byte[] pdf = TestPdf.Create(
                new[] { (72f, 700f, "Contract for services") },
                new[] { (72f, 700f, "Nothing here"), (300f, 500f, "The contract ends") });
            var (service, events) = Searcher(TestPdf.Open(pdf).Document);

            for (int i = 0; i < 3; i++)
                service.FindNext("contract", false);

            Assert.Equal(new[] { "found 0 left", "found 1 right", "end" }, events);
        }

        [Fact]
        public void SearchingUpStartsOnTheLastPageAndMovesBackToTheFirst()
        {
            byte[] pdf = TestPdf.Create(
                new[] { (72f, 700f, "Contract for services") },
                new[] { (72f, 700f, "Nothing here"), (300f, 500f, "The contract ends") });
            var (service, events) = Searcher(TestPdf.Open(pdf).Document);

            for (int i = 0; i < 3; i++)
                service.FindNext("contract", true);

            Assert.Equal(new[] { "found 1 right", "found 0 left", "end" }, events);
        }

        [Fact]
        public void SearchRespectsCaseWhenAskedAndReportsNothingFound()
        {
            var (service, events) = Searcher(TestPdf.Open(TestPdf.Create(new[] { (72f, 700f, "Contract") })).Document);

            service.FindNext("contract", false, matchCase: true);
            service.FindNext("missing", false);

            Assert.Equal(new[] { "nothing", "nothing" }, events);
        }

        [Fact]
        public void WatermarkIsAddedOncePerPage()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(2));
            var watermarker = new PdfiumWatermarker();

            Assert.True(watermarker.AddWatermark(model.Document, "EVALUATION", 1033));
            Assert.True(watermarker.AddWatermark(model.Document, "EVALUATION", 1033));

            PdfDocumentModel saved = TestPdf.SaveAndReopen(model);
            foreach (PdfPage page in saved.Document.Pages)
                Assert.Single(page.Annots, a => a.Dictionary.GetStringBy("Subtype") == "Watermark");
        }
    }
}
