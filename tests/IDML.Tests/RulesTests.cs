using System;
using System.Linq;
using Ionic.Zlib;
using Ixnetec.IDML;
using Ixnetec.IDML.Exceptions;
using Ixnetec.Licensing;
using XmpCore;
using XmpCore.Options;
using Xunit;

namespace IDML.Tests
{
    /// <summary>The licence gate, the version check and the upgrade of old pen data.</summary>
    public class RulesTests : LicensedTest
    {
        private const string Ns = TestPdf.Namespace;

        [Fact]
        public void Objects_are_created_only_with_the_IDML_or_the_BAXTER_feature()
        {
            // The licence string handed to Utility.setLicense stays; only the test grant goes.
            LicenseValidator.Instance.RevokeForTest();

            Exception refused = Assert.Throws<Exception>(() => new Reader());
            Assert.Equal("The provided License does not have rights to use IDML.", refused.Message);

            // SignPro's licence carries BAXTER_ACCESS, not IDML_ACCESS; that alone opens IDML.
            LicenseValidator.Instance.GrantForTest("prod", DateTime.Today.AddYears(1), 1, "BAXTER_ACCESS");
            Assert.Null(Record.Exception(() => new Reader()));
        }

        [Fact]
        public void Reader_refuses_metadata_of_a_newer_version()
        {
            string newer = TestPdf.Packet("document", xmp => xmp.SetStructField(Ns, "InkDoc", Ns, "version", "3"));
            string path = TestPdf.Create(Folder, 1, catalogXmp: newer);

            Assert.Throws<IncompatibleVersionException>(() => new Reader().readFromFile(path));
        }

        [Fact]
        public void Pen_data_in_the_old_layout_is_upgraded_on_reading()
        {
            // A document packet without a version is version 0; its page holds one stroke in the
            // compressed v0 layout (bare base64 items) and one in the uncompressed PenData layout.
            string document = TestPdf.Packet("document", xmp => { });
            string page = TestPdf.Packet("page", xmp =>
            {
                xmp.SetStructField(Ns, "PageID", Ns, "pdfPage", "1");
                var ordered = new PropertyOptions { IsArrayOrdered = true };
                var structure = new PropertyOptions { IsStruct = true };
                byte[] compressed = ZlibStream.CompressString("10,20,0.5,#000000,;11,21,0.6,#000000,;");
                xmp.AppendArrayItem(Ns, "CompressedPenData", ordered, XmpUtils.EncodeBase64(compressed), null);

                xmp.AppendArrayItem(Ns, "PenData", ordered, null, structure);
                string stroke = XmpPathFactory.ComposeArrayItemPath("PenData", 1) + "/wgss:Stroke";
                xmp.AppendArrayItem(Ns, stroke, ordered, null, structure);
                string point = XmpPathFactory.ComposeArrayItemPath(stroke, 1);
                xmp.SetProperty(Ns, point + "/wgss:x", "30");
                xmp.SetProperty(Ns, point + "/wgss:y", "40");
                xmp.SetProperty(Ns, point + "/wgss:w", "0.7");
                xmp.SetProperty(Ns, point + "/wgss:inkColor", "#0000FF");
            });
            string path = TestPdf.Create(Folder, 1, catalogXmp: document, firstPageXmp: page);

            var reader = new Reader();
            reader.readFromFile(path);
            Page read = Assert.Single(reader.document.pages);

            Assert.Equal(new[] { "10,20,0.5,0,#000000 11,21,0.6,0,#000000", "30,40,0.7,0,#0000FF" }, read.penData.Select(Text));

            // Edited and written back, the page is in the current layout, old strokes and new alike.
            read.penDataAppend(new Stroke(new[] { new Point("50", "60", "0.8", "4", "#00FF00") }.ToList()));
            reader.document.finalise(path);
            read.finalise(path);
            var again = new Reader();
            again.readFromFile(path);
            Assert.Equal("2", again.document.inkDocVersion);
            Assert.Equal(new[] { "10,20,0.5,0,#000000 11,21,0.6,0,#000000", "30,40,0.7,0,#0000FF", "50,60,0.8,4,#00FF00" },
                Assert.Single(again.document.pages).penData.Select(Text));
        }

        private static string Text(Stroke stroke) =>
            string.Join(" ", stroke.points.Select(p => string.Join(",", p.x, p.y, p.w, p.t, p.ink_color)));
    }
}
