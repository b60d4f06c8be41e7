// Stands in for the maker's signing engine (IxnetecPDFSDK): the annotations of a page, its form
// fields and signatures, read from the widget and signature dictionaries.
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using PS = PdfSharp.Pdf;

namespace IxnetecPDFSDK
{
    public class Annotation
    {
        private readonly AnnotationType _type;

        internal Annotation(PS.PdfDictionary dictionary, AnnotationType type)
        {
            Dictionary = dictionary;
            _type = type;
        }

        internal PS.PdfDictionary Dictionary { get; }

        public AnnotationType getAnnotationType() => _type;

        public PDFRect getRect()
        {
            var rect = PDFEngine.Resolve(Dictionary.Elements["/Rect"]) as PS.PdfArray;
            float At(int i) => rect != null && rect.Elements.Count > i ? (float)(PDFEngine.NumberOf(rect.Elements[i]) ?? 0) : 0f;
            return new PDFRect
            {
                left = Math.Min(At(0), At(2)),
                bottom = Math.Min(At(1), At(3)),
                right = Math.Max(At(0), At(2)),
                top = Math.Max(At(1), At(3))
            };
        }
    }

    public class FormField : Annotation
    {
        private readonly FormType _formType;

        internal FormField(PS.PdfDictionary widget, FormType formType) : base(widget, AnnotationType.ANNOT_WIDGET)
        {
            _formType = formType;
        }

        public FormType getFormType() => _formType;

        /// <summary>The field's full name.</summary>
        public string getName() => PDFEngine.FullName(Dictionary);
    }

    /// <summary>
    /// A signature field. Its status checks the CMS signature in Contents against the bytes its
    /// ByteRange covers; a valid signature whose range ends before the file does is outdated.
    /// </summary>
    public class Signature : FormField
    {
        private readonly PDFEngine _engine;

        internal Signature(PS.PdfDictionary widget, PDFEngine engine) : base(widget, FormType.SIGNATURE)
        {
            _engine = engine;
        }

        private PS.PdfDictionary Value => PDFEngine.SignatureValue(Dictionary);

        private string Entry(string key) => Value == null ? null : PDFEngine.TextOf(Value.Elements[key]);

        public string getSignatory() => Entry("/Name");

        public string getReason() => Entry("/Reason");

        public string getContactInfo() => Entry("/ContactInfo");

        public string getLocation() => Entry("/Location");

        /// <summary>The signing time as a PDF date string (the M entry).</summary>
        public string getSigningDate() => Entry("/M");

        public string getCertificateIssuer()
        {
            try
            {
                return SignerCertificate(out _)?.IssuerDN.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public SigningStatus getSigningStatus()
        {
            if (Value == null)
                return SigningStatus.SigningStatusNotSigned;
            try
            {
                X509Certificate certificate = SignerCertificate(out SignerInformation signer);
                if (certificate == null || !signer.Verify(certificate))
                    return SigningStatus.SigningStatusInvalid;
                int[] range = ByteRange();
                return range[2] + range[3] < _engine.Bytes.Length ? SigningStatus.SigningStatusOKButOutdated : SigningStatus.SigningStatusOK;
            }
            catch (Exception)
            {
                return SigningStatus.SigningStatusInvalid;
            }
        }

        private int[] ByteRange()
        {
            var array = (PS.PdfArray)PDFEngine.Resolve(Value.Elements["/ByteRange"]);
            return array.Elements.Select(e => (int)(PDFEngine.NumberOf(e) ?? 0)).ToArray();
        }

        /// <summary>
        /// The CMS signer over the signed bytes, and its certificate. The signature is read from the
        /// file's bytes between the two ranges (it is not encrypted, even in an encrypted document).
        /// </summary>
        private X509Certificate SignerCertificate(out SignerInformation signer)
        {
            int[] range = ByteRange();
            byte[] file = _engine.Bytes;
            if (range.Length != 4 || range[0] != 0 || range[1] < 1 || range[2] <= range[1] + 1 || range[3] < 0 ||
                (long)range[2] + range[3] > file.Length || file[range[1]] != '<' || file[range[2] - 1] != '>')
                throw new FormatException("The signature's byte range doesn't frame its Contents.");
            var signed = new byte[range[1] + range[3]];
            Buffer.BlockCopy(file, range[0], signed, 0, range[1]);
            Buffer.BlockCopy(file, range[2], signed, range[1], range[3]);
            byte[] contents = CmsSignature.FromHex(Encoding.ASCII.GetString(file, range[1] + 1, range[2] - range[1] - 2));
            var cms = new CmsSignedData(new CmsProcessableByteArray(signed), contents);
            signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
            var sid = signer.SignerID;
            return cms.GetCertificates().EnumerateMatches(sid).FirstOrDefault();
        }
    }
}
