using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Ixnetec.SignPro.Extensions
{
    public static class X509Certificate2Extensions
    {
        /// <summary>
        /// The certificate's friendly name, else its subject's simple name, with every character
        /// that a file name can't hold replaced by '_'.
        /// </summary>
        public static string GetSafeName(this X509Certificate2 certificate)
        {
            string name = string.IsNullOrWhiteSpace(certificate.FriendlyName)
                ? certificate.GetNameInfo(X509NameType.SimpleName, false)
                : certificate.FriendlyName;
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
