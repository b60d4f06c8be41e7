// Stands in for the maker's signing engine (IxnetecPDFSDK): the enumerations, value types and
// signing parameters its callers use.
using System;

namespace IxnetecPDFSDK
{
    public enum HashType
    {
        SHA512
    }

    public enum AnnotationType
    {
        ANNOT_UNKNOWN,
        ANNOT_WIDGET
    }

    public enum FormType
    {
        UNKNOWN,
        SIGNATURE
    }

    public enum SigningStatus
    {
        SigningStatusNotSigned,
        SigningStatusOK,
        /// <summary>Valid, but the document was changed (appended to) after signing.</summary>
        SigningStatusOKButOutdated,
        SigningStatusInvalid
    }

    /// <summary>The DocMDP level a certifying signature sets (its P value).</summary>
    public enum CertificationMode
    {
        CERTIFY_NONE = 0,
        CERTIFY_NO_CHANGES_ALLOWED = 1,
        CERTIFY_FORM_FILLING_AND_SIGNING_ONLY = 2,
        CERTIFY_ANNOTATION_AND_FORM_FILLING_AND_SIGNING_ONLY = 3
    }

    public enum FontName
    {
        CODE_2000
    }

    /// <summary>Permission bits of an encrypted document's P entry.</summary>
    [Flags]
    public enum PdfUserAccessPermission
    {
        PRINT_ENCRYPTED = 1 << 2,
        MODIFY_CONTENTS = 1 << 3,
        COPY_AND_EXTRACT = 1 << 4,
        ADD_AND_MODIFY_ANNOTATIONS = 1 << 5,
        FILL_IN_FORM = 1 << 8,
        EXTRACT_FOR_ACCESSIBILITY = 1 << 9,
        INSERT_DELETE_AND_ROTATE_PAGES = 1 << 10,
        PRINT_DIGITAL_IMAGE = 1 << 11
    }

    /// <summary>Signs the bytes at data (size long) and returns the CMS signature as hex.</summary>
    public delegate string SignExternal(IntPtr data, int size);

    /// <summary>A set of permissions; an unencrypted document has them all (-1).</summary>
    public class Permissions
    {
        private int _permissions;

        public Permissions()
        {
        }

        internal Permissions(int permissions)
        {
            _permissions = permissions;
        }

        public void addPermission(PdfUserAccessPermission permission)
        {
            _permissions |= (int)permission;
        }

        public int getPermissions() => _permissions;
    }

    public class DocumentInfo
    {
        public Permissions permissions;
    }

    public class DocumentHash
    {
        private readonly byte[] _data;
        private readonly long _documentLength;

        internal DocumentHash(byte[] data, long documentLength)
        {
            _data = data;
            _documentLength = documentLength;
        }

        public byte[] getData() => _data;

        public long getDocumentLength() => _documentLength;
    }

    /// <summary>A rectangle in page space.</summary>
    public struct PDFRect
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }

    /// <summary>What a signature holds and how it looks; handed to PDFEngine.signDocument.</summary>
    public class SignatureData
    {
        public string fieldName;
        public string signatureText;
        public string signatoryName;
        public string signingReason;
        public string contactInfo;
        public string location;
        public float minInkWidth;
        public float maxInkWidth;
        public string metaData;
        public CertificationMode certificationMode;
        public int inkColor;
        public bool drawTextInfo;
        public string customInfoText;
        public FontName fontName;
        public byte[] fontData;
        public SignExternal signExternal;
        public bool encrypt;
        public string ownerPassword;
        public string userPassword;
        /// <summary>What the encrypted document permits to a user who opens it with the user password.</summary>
        public Permissions permissions;
    }
}
