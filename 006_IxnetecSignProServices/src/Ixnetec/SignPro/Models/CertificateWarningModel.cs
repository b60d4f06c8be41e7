using System;

namespace Ixnetec.SignPro.Models
{
    /// <summary>The certificate warning shown last, and when; kept in the user settings as XML.</summary>
    public class CertificateWarningModel
    {
        public DateTime ShownAt { get; set; }

        public string CertificateString { get; set; }
    }
}
