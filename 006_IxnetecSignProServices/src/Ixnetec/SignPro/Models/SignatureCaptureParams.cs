using System.Collections.Generic;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Models
{
    /// <summary>What the signatory dialog starts from: the known details and the devices to choose from.</summary>
    public class SignatureCaptureParams : SignatureInfoSettings
    {
        public SignatureDeviceSelectionMode SelectionMode { get; set; }

        public SignatureDevice PreferredDevice { get; set; }

        public IList<SignatureDevice> DeviceList { get; set; }
    }
}
