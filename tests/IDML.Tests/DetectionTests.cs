using System.IO;
using System.Text;
using Ixnetec.IDML;
using Ixnetec.IDML.Exceptions;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Xunit;

namespace IDML.Tests
{
    /// <summary>Telling whether a file or an XMP packet holds the document metadata.</summary>
    public class DetectionTests : LicensedTest
    {
        [Fact]
        public void Detects_metadata_in_a_file_only_once_it_is_written()
        {
            // A freshly made PDF has no metadata. Only Document.finalise writes it, so the same
            // file is checked before and after.
            string path = TestPdf.Create(Folder, 1);
            using (var stream = File.OpenRead(path))
                Assert.False(Utility.fileContainsBarberaMetadata(stream));

            new Document { clientAppName = "SignPro" }.finalise(path);

            using (var stream = File.OpenRead(path))
                Assert.True(Utility.fileContainsBarberaMetadata(stream));
        }

        [Fact]
        public void Detects_metadata_in_an_xmp_packet()
        {
            string path = TestPdf.Create(Folder, 1, new[] { "Signature1" });
            new Field { pdfID = "Signature1", name = "Signer" }.finalise(path, 0);

            string packet;
            // The test expects Field.finalise to store its packet as a Metadata stream on the
            // field's widget. That widget is the first annotation of page 0, and DecodedData gives
            // the stream unfiltered.
            using (var stream = File.OpenRead(path))
            using (PdfDocument pdf = PdfDocument.Load(stream))
                packet = Encoding.UTF8.GetString(pdf.Pages[0].Annots[0].Dictionary.GetBy("Metadata").As<PdfTypeStream>().DecodedData);

            Assert.True(Utility.containsBarberaMetadata(packet));
        }

        [Fact]
        public void Reader_refuses_a_pdf_without_metadata()
        {
            string path = TestPdf.Create(Folder, 1, new[] { "Signature1" });

            // A PDF without the metadata makes readFromFile throw rather than give an empty
            // document.
            Assert.Throws<NonBarberaDocumentException>(() => new Reader().readFromFile(path));
        }
    }
}
