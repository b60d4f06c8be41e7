// Stands in for the maker's signing engine (IxnetecPDFSDK): writes a signature into a document (its
// field, signature dictionary, certification and appearance), saves it with the PDF stand-in's
// incremental writer, then fills in the byte range and the CMS signature over it. The pen strokes
// in signatureText are in the pad SDK's own format, which nothing here decodes: the appearance
// shows the signature's text only.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using PdfSharp.Pdf.IO;
using PS = PdfSharp.Pdf;

namespace IxnetecPDFSDK
{
    internal sealed class SignatureWriter
    {
        /// <summary>The bytes reserved in Contents for the CMS signature.</summary>
        private const int ContentsSize = 16384;
        private const string ByteRangePlaceholder = "[0 0000000000 0000000000 0000000000]";
        private const string MetaDataKey = "/wgss_SignatureData";
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private readonly PdfDocument _document;
        private readonly int _pageIndex;
        private readonly bool _isSigned;

        public SignatureWriter(PdfDocument document, int pageIndex, bool isSigned)
        {
            _document = document;
            _pageIndex = pageIndex;
            _isSigned = isSigned;
        }

        /// <summary>
        /// Writes the document anew, encrypted with the signature data's passwords and granting its
        /// permissions (PDFsharp's standard security handler, which always permits extraction for
        /// accessibility).
        /// </summary>
        public static byte[] Encrypt(byte[] bytes, string password, SignatureData data)
        {
            PS.PdfDocument copy = PdfReader.Open(new MemoryStream(bytes, false), password, PdfDocumentOpenMode.Modify);
            PS.Security.PdfSecuritySettings security = copy.SecuritySettings;
            security.UserPassword = data.userPassword ?? "";
            security.OwnerPassword = data.ownerPassword ?? "";
            int granted = data.permissions?.getPermissions() ?? 0;
            bool Has(PdfUserAccessPermission permission) => (granted & (int)permission) != 0;
            security.PermitPrint = Has(PdfUserAccessPermission.PRINT_ENCRYPTED);
            security.PermitModifyDocument = Has(PdfUserAccessPermission.MODIFY_CONTENTS);
            security.PermitExtractContent = Has(PdfUserAccessPermission.COPY_AND_EXTRACT);
            security.PermitAnnotations = Has(PdfUserAccessPermission.ADD_AND_MODIFY_ANNOTATIONS);
            security.PermitFormsFill = Has(PdfUserAccessPermission.FILL_IN_FORM);
            security.PermitAssembleDocument = Has(PdfUserAccessPermission.INSERT_DELETE_AND_ROTATE_PAGES);
            security.PermitFullQualityPrint = Has(PdfUserAccessPermission.PRINT_DIGITAL_IMAGE);
            var output = new MemoryStream();
            copy.Save(output);
            return output.ToArray();
        }

        /// <summary>
        /// Signs the named field, or a new one at the rectangle on the page, and returns the signed
        /// file: the loaded bytes followed by the update that holds the signature.
        /// </summary>
        public byte[] Sign(SignatureData data, CmsSignature signer, float left, float bottom, float right, float top)
        {
            PS.PdfDictionary acroForm = AcroForm();
            PS.PdfDictionary field = PDFEngine.Fields(_document).FirstOrDefault(f => PDFEngine.FullName(f) == data.fieldName);
            if (field == null)
                field = NewField(acroForm, string.IsNullOrEmpty(data.fieldName) ? "Signature" : data.fieldName, left, bottom, right, top);
            else if (PDFEngine.FieldType(field) != "Sig")
                throw new InvalidOperationException($"The field {data.fieldName} is not a signature field.");
            else if (PDFEngine.SignatureValue(field) != null)
                throw new InvalidOperationException($"The field {data.fieldName} is already signed.");

            PS.PdfDictionary value = SignatureValue(data);
            field.Elements["/V"] = value.Reference;
            acroForm.Elements["/SigFlags"] = new PS.PdfInteger(3);
            // Only a document's first signature can certify it; later ones are approval signatures.
            if (data.certificationMode != CertificationMode.CERTIFY_NONE && !_isSigned)
                Certify(value, (int)data.certificationMode);
            PS.PdfDictionary widget = Widget(field);
            widget.Elements["/AP"] = Appearance(widget, data);

            var output = new MemoryStream();
            _document.Save(output, SaveFlags.Incremental);
            return Seal(output.ToArray(), _document.Original.Length, signer);
        }

        private PS.PdfDictionary AcroForm()
        {
            PS.PdfDictionary catalog = _document.RootDictionary;
            if (!(PDFEngine.Resolve(catalog.Elements["/AcroForm"]) is PS.PdfDictionary acroForm))
            {
                acroForm = new PS.PdfDictionary();
                _document.Doc.Internals.AddObject(acroForm);
                catalog.Elements["/AcroForm"] = acroForm.Reference;
            }
            if (!(PDFEngine.Resolve(acroForm.Elements["/Fields"]) is PS.PdfArray))
                acroForm.Elements["/Fields"] = new PS.PdfArray();
            return acroForm;
        }

        /// <summary>A signature field that is its own widget, on the open page.</summary>
        private PS.PdfDictionary NewField(PS.PdfDictionary acroForm, string name, float left, float bottom, float right, float top)
        {
            PS.PdfDictionary page = _document.Pages.GetPageDictionary(_pageIndex);
            var widget = new PS.PdfDictionary();
            widget.Elements["/Type"] = new PS.PdfName("/Annot");
            widget.Elements["/Subtype"] = new PS.PdfName("/Widget");
            widget.Elements["/FT"] = new PS.PdfName("/Sig");
            widget.Elements["/T"] = PdfTypeString.Create(name).Item;
            widget.Elements["/F"] = new PS.PdfInteger(132);
            widget.Elements["/Rect"] = new PS.PdfArray(null, new PS.PdfReal(Math.Min(left, right)), new PS.PdfReal(Math.Min(bottom, top)),
                new PS.PdfReal(Math.Max(left, right)), new PS.PdfReal(Math.Max(bottom, top)));
            widget.Elements["/P"] = page.Reference;
            _document.Doc.Internals.AddObject(widget);

            if (PDFEngine.Resolve(page.Elements["/Annots"]) is PS.PdfArray annots)
                annots.Elements.Add(widget.Reference);
            else
                page.Elements["/Annots"] = new PS.PdfArray(null, widget.Reference);
            ((PS.PdfArray)PDFEngine.Resolve(acroForm.Elements["/Fields"])).Elements.Add(widget.Reference);
            return widget;
        }

        /// <summary>The field's widget: the field itself, or its first kid.</summary>
        private static PS.PdfDictionary Widget(PS.PdfDictionary field) =>
            PDFEngine.Resolve(field.Elements["/Kids"]) is PS.PdfArray kids && kids.Elements.Count > 0 && PDFEngine.Resolve(kids.Elements[0]) is PS.PdfDictionary kid
                ? kid
                : field;

        /// <summary>The signature dictionary, with room left for the byte range and the signature.</summary>
        private PS.PdfDictionary SignatureValue(SignatureData data)
        {
            var value = new PS.PdfDictionary();
            value.Elements["/Type"] = new PS.PdfName("/Sig");
            value.Elements["/Filter"] = new PS.PdfName("/Adobe.PPKLite");
            value.Elements["/SubFilter"] = new PS.PdfName("/adbe.pkcs7.detached");
            SetText(value, "/Name", data.signatoryName);
            SetText(value, "/Reason", data.signingReason);
            SetText(value, "/Location", data.location);
            SetText(value, "/ContactInfo", data.contactInfo);
            SetText(value, MetaDataKey, data.metaData);
            value.Elements["/M"] = new PS.PdfString(PdfDate(DateTime.Now));
            value.Elements["/ByteRange"] = new PS.PdfLiteral(ByteRangePlaceholder);
            value.Elements["/Contents"] = new PS.PdfLiteral("<" + new string('0', 2 * ContentsSize) + ">");
            _document.Doc.Internals.AddObject(value);
            return value;
        }

        private static void SetText(PS.PdfDictionary dictionary, string key, string text)
        {
            if (!string.IsNullOrEmpty(text))
                dictionary.Elements[key] = PdfTypeString.Create(text).Item;
        }

        /// <summary>Makes the signature certify the document with the DocMDP permission level.</summary>
        private void Certify(PS.PdfDictionary value, int level)
        {
            var transformParams = new PS.PdfDictionary();
            transformParams.Elements["/Type"] = new PS.PdfName("/TransformParams");
            transformParams.Elements["/P"] = new PS.PdfInteger(level);
            transformParams.Elements["/V"] = new PS.PdfName("/1.2");
            var reference = new PS.PdfDictionary();
            reference.Elements["/Type"] = new PS.PdfName("/SigRef");
            reference.Elements["/TransformMethod"] = new PS.PdfName("/DocMDP");
            reference.Elements["/TransformParams"] = transformParams;
            value.Elements["/Reference"] = new PS.PdfArray(null, reference);

            PS.PdfDictionary catalog = _document.RootDictionary;
            if (!(PDFEngine.Resolve(catalog.Elements["/Perms"]) is PS.PdfDictionary perms))
            {
                perms = new PS.PdfDictionary();
                catalog.Elements["/Perms"] = perms;
            }
            perms.Elements["/DocMDP"] = value.Reference;
        }

        /// <summary>A form XObject as wide and high as the widget, showing the info text in the ink colour.</summary>
        private PS.PdfDictionary Appearance(PS.PdfDictionary widget, SignatureData data)
        {
            var rect = (PS.PdfArray)PDFEngine.Resolve(widget.Elements["/Rect"]);
            float At(int i) => (float)(PDFEngine.NumberOf(rect.Elements[i]) ?? 0);
            float width = Math.Abs(At(2) - At(0)), height = Math.Abs(At(3) - At(1));

            var content = new StringBuilder();
            var resources = new PS.PdfDictionary();
            string[] lines = (data.customInfoText ?? "").Split('\n').Where(line => line.Length > 0).ToArray();
            if (lines.Length > 0)
            {
                PS.PdfItem font;
                if (data.fontData != null)
                {
                    font = PdfFont.CreateEmbeddedFont(_document, data.fontData, FontCharSet.ANSI, false).FontDictionary.Reference;
                }
                else
                {
                    var helvetica = new PS.PdfDictionary();
                    helvetica.Elements["/Type"] = new PS.PdfName("/Font");
                    helvetica.Elements["/Subtype"] = new PS.PdfName("/Type1");
                    helvetica.Elements["/BaseFont"] = new PS.PdfName("/Helvetica");
                    helvetica.Elements["/Encoding"] = new PS.PdfName("/WinAnsiEncoding");
                    font = helvetica;
                }
                var fonts = new PS.PdfDictionary();
                fonts.Elements["/F1"] = font;
                resources.Elements["/Font"] = fonts;

                float size = Math.Min(10f, height / (lines.Length + 1));
                string Number(double n) => n.ToString("0.###", CultureInfo.InvariantCulture);
                content.Append("BT /F1 ").Append(Number(size)).Append(" Tf ")
                    .Append(Number(((data.inkColor >> 16) & 0xFF) / 255.0)).Append(' ')
                    .Append(Number(((data.inkColor >> 8) & 0xFF) / 255.0)).Append(' ')
                    .Append(Number((data.inkColor & 0xFF) / 255.0)).Append(" rg ")
                    .Append(Number(size * 1.2)).Append(" TL 2 ").Append(Number(height - size)).Append(" Td\n");
                foreach (string line in lines)
                {
                    content.Append('(');
                    foreach (char ch in line)
                    {
                        if (ch == '(' || ch == ')' || ch == '\\')
                            content.Append('\\');
                        content.Append(ch <= 0xFF ? ch : '?');
                    }
                    content.Append(") Tj T*\n");
                }
                content.Append("ET");
            }

            var form = new PS.PdfDictionary();
            form.CreateStream(Latin1.GetBytes(content.ToString()));
            form.Elements["/Type"] = new PS.PdfName("/XObject");
            form.Elements["/Subtype"] = new PS.PdfName("/Form");
            form.Elements["/BBox"] = new PS.PdfArray(null, new PS.PdfInteger(0), new PS.PdfInteger(0), new PS.PdfReal(width), new PS.PdfReal(height));
            form.Elements["/Resources"] = resources;
            _document.Doc.Internals.AddObject(form);
            var appearance = new PS.PdfDictionary();
            appearance.Elements["/N"] = form.Reference;
            return appearance;
        }

        /// <summary>
        /// Fills in the byte range (all but the Contents string) and the CMS signature over those
        /// bytes, in the update that begins after the loaded bytes.
        /// </summary>
        private static byte[] Seal(byte[] output, int updateStart, CmsSignature signer)
        {
            int rangeAt = IndexOf(output, Latin1.GetBytes(ByteRangePlaceholder), updateStart);
            int contentsAt = IndexOf(output, Latin1.GetBytes("/Contents <" + new string('0', 64)), updateStart);
            if (rangeAt < 0 || contentsAt < 0)
                throw new InvalidOperationException("The signature's place was not found in the written update.");
            int start = contentsAt + "/Contents ".Length;
            int end = start + 2 * ContentsSize + 2;

            string range = $"[0 {start} {end} {output.Length - end}]".PadRight(ByteRangePlaceholder.Length);
            Latin1.GetBytes(range, 0, range.Length, output, rangeAt);

            var signed = new byte[start + output.Length - end];
            Buffer.BlockCopy(output, 0, signed, 0, start);
            Buffer.BlockCopy(output, end, signed, start, output.Length - end);
            byte[] cms = signer.Sign(signed);
            if (cms.Length > ContentsSize)
                throw new InvalidOperationException("The signature is larger than the room kept for it.");
            string hex = string.Concat(cms.Select(b => b.ToString("X2")));
            Latin1.GetBytes(hex, 0, hex.Length, output, start + 1);
            return output;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(from, 0); i <= data.Length - pattern.Length; i++)
            {
                int k = 0;
                while (k < pattern.Length && data[i + k] == pattern[k])
                    k++;
                if (k == pattern.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>A PDF date with the local offset, D:YYYYMMDDHHmmSS+HH'mm'.</summary>
        private static string PdfDate(DateTime time)
        {
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(time);
            string sign = offset < TimeSpan.Zero ? "-" : "+";
            offset = offset.Duration();
            return "D:" + time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + sign + offset.Hours.ToString("00") + "'" + offset.Minutes.ToString("00") + "'";
        }
    }
}
