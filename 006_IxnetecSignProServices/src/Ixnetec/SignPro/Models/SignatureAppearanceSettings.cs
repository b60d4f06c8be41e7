using System.Drawing;
using Patagames.Pdf.Enums;

namespace Ixnetec.SignPro.Models
{
    /// <summary>How a signature is drawn: its ink, the rotation of its page, and whether its details show.</summary>
    public class SignatureAppearanceSettings
    {
        public Color InkColor { get; set; }

        public float InkWidth { get; set; }

        public PageRotate PageRotation { get; set; }

        public bool ShowSignatureInfo { get; set; }

        public bool TransparentBackground { get; set; }
    }
}
