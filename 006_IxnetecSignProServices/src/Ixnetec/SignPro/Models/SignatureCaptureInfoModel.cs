using Ixnetec.SignPro.Interop;

namespace Ixnetec.SignPro.Models
{
    /// <summary>The signatory's details and the device chosen to capture the signature with.</summary>
    public class SignatureCaptureInfoModel : SignatureInfoSettings
    {
        public SignatureDevice Device { get; set; }
    }
}
