/*
 * Builds a two-page sample PDF, writes document, page and field metadata into it with the three
 * finalise calls, then reads it back through Reader and checks every value, pen data included. The
 * read-back test also expects two values the sample never sets: version "2" and the licence
 * payload that LicensedTest handed to Utility.setLicense. A second test reuses one Reader on two
 * files and expects only the last file's content. A third checks that a signed PDF keeps its
 * original bytes as a prefix and grows by an appended section. Each test works in LicensedTest's
 * temporary folder and under its licence grant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixnetec.IDML;
using Xunit;

namespace IDML.Tests
{
    /// <summary>Writing document, page and field metadata into a PDF with finalise, and reading it back.</summary>
    public class MetadataTests : LicensedTest
    {
        /// <summary>
        /// Start time stamped on every stroke that the Stroke helper builds; the first test expects
        /// it back unchanged on the stroke it reads.
        /// </summary>
        private static readonly DateTime StrokeStart = new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>
        /// A two-page PDF with fields Signature1 and Initials1 on page 1, finalised with metadata for
        /// the document, page 1 and Signature1.
        /// </summary>
        private string WriteSample()
        {
            // Signature1 and Initials1 become widgets on page 1, and the file gets a fresh random
            // name in the test's folder.
            string path = TestPdf.Create(Folder, 2, new[] { "Signature1", "Initials1" });

            // pageCompletionOrder lists page 2 before page 1, and pageIDList pairs PDF page
            // numbers, as strings, with page UUIDs; the read-back test compares both in exactly
            // this order.
            var document = new Document
            {
                clientAppName = "SignPro",
                clientDeviceName = "STU-540",
                completionTime = "2024-05-01T10:05:00Z",
                pageCompletionOrder = new List<int> { 2, 1 },
                pageIDList = new List<Tuple<string, string>> { Tuple.Create("1", "page-a"), Tuple.Create("2", "page-b") },
            };
            // Only page 1 gets a Page object, so the reader is expected to return a single page
            // rather than two.
            var page = new Page { pdfPage = "1", uuid = "page-a", fieldIDList = new List<string> { "Signature1" } };
            page.penDataAppend(Stroke(Point("5", "6", "0.2", "0", "#FF0000")));
            // Initials1 gets no Field object, so Signature1 should be the only field on the read
            // page.
            var field = new Field { pdfID = "Signature1", UUID = "field-1", name = "Signer", required = true };
            field.penData = new List<Stroke>
            {
                Stroke(Point("10", "20", "0.5", "0", "#000000"), Point("11", "21", "0.6", "8", "#000000")),
                Stroke(Point("99", "99", "1", "16", "#000000")),
            };
            // Drops the one-point stroke at 99,99, leaving the two-point stroke as the single
            // stroke the reader should return.
            field.penDataRemoveLastStroke();

            // Each finalise call writes its own level's metadata into the same file; the sample
            // writes the document level, then the page, then the field.
            document.finalise(path);
            page.finalise(path);
            field.finalise(path, 0);
            return path;
        }

        [Fact]
        public void Finalised_metadata_and_pen_data_read_back_through_Reader()
        {
            string path = WriteSample();

            var reader = new Reader();
            reader.readFromFile(path);
            // readFromFile fills reader.document, which carries the pages, and each page carries
            // its fields.
            Document document = reader.document;

            Assert.Equal("SignPro", document.clientAppName);
            Assert.Equal("STU-540", document.clientDeviceName);
            Assert.Equal("2024-05-01T10:05:00Z", document.completionTime);
            Assert.Equal(new[] { 2, 1 }, document.pageCompletionOrder);
            Assert.Equal(new[] { Tuple.Create("1", "page-a"), Tuple.Create("2", "page-b") }, document.pageIDList);
            Assert.Equal("2", document.inkDocVersion);
            Assert.Equal(LicencePayload, document.inkDocLicence);

            // Page 2 had no page metadata written, so no entry for it is expected.
            Page page = Assert.Single(document.pages);
            Assert.Equal("page-a", page.uuid);
            Assert.Equal(new[] { "Signature1" }, page.fieldIDList);
            // Points formats a point as x,y,w,t,color, so the "0" here is the t value given in
            // WriteSample.
            Assert.Equal(new[] { "5,6,0.2,0,#FF0000" }, Points(page.penData.Single()));

            Field field = Assert.Single(page.fields);
            // getFieldByPdfID must hand back the same instance that page.fields holds, not an
            // equal copy.
            Assert.Same(field, page.getFieldByPdfID("Signature1"));
            Assert.Equal("field-1", field.UUID);
            Assert.Equal("Signer", field.name);
            Assert.True(field.required);
            Stroke stroke = Assert.Single(field.penData);
            Assert.Equal(new[] { "10,20,0.5,0,#000000", "11,21,0.6,8,#000000" }, Points(stroke));
            Assert.Equal(StrokeStart, stroke.startTime);
        }

        [Fact]
        public void A_reader_used_again_holds_only_the_second_document()
        {
            // One page, no fields, and only document-level metadata.
            string other = TestPdf.Create(Folder, 1);
            new Document { clientAppName = "Other" }.finalise(other);

            var reader = new Reader();
            reader.readFromFile(WriteSample());
            // The first read filled pages; an empty list after the second read shows that nothing
            // from the first file is carried over.
            reader.readFromFile(other);

            Assert.Equal("Other", reader.document.clientAppName);
            Assert.Empty(reader.document.pages);
        }

        [Fact]
        public void Signed_pdf_keeps_its_bytes_and_gets_the_metadata_appended()
        {
            // signed gives Signature1 a /V signature dictionary and sets the AcroForm's /SigFlags.
            string path = TestPdf.Create(Folder, 1, new[] { "Signature1" }, signed: true);
            byte[] signedBytes = File.ReadAllBytes(path);

            new Document { clientAppName = "SignPro" }.finalise(path);

            byte[] updated = File.ReadAllBytes(path);
            Assert.True(updated.Length > signedBytes.Length);
            // The first signedBytes.Length bytes are unchanged, so the metadata was added after
            // the original bytes rather than rewriting them.
            Assert.Equal(signedBytes, updated.Take(signedBytes.Length));
            var reader = new Reader();
            reader.readFromFile(path);
            Assert.Equal("SignPro", reader.document.clientAppName);
        }

        private static Stroke Stroke(params Ixnetec.IDML.Point[] points) =>
            new Stroke(points.ToList()) { startTime = StrokeStart };

        /// <summary>
        /// All five values are strings, in the order x, y, w, t, color.
        /// </summary>
        private static Ixnetec.IDML.Point Point(string x, string y, string w, string t, string color) =>
            new Ixnetec.IDML.Point(x, y, w, t, color);

        /// <summary>
        /// Points become comparable strings, such as "10,20,0.5,0,#000000".
        /// </summary>
        private static IEnumerable<string> Points(Stroke stroke) =>
            stroke.points.Select(p => string.Join(",", p.x, p.y, p.w, p.t, p.ink_color));
    }
}
