using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Models.Enterprise
{
    /// <summary>
    /// A signature area to add. Type names a SignatureFormat; Biometric is true unless the parameters
    /// say otherwise, as for any signature area.
    /// </summary>
    public class SignatureModel
    {
        public SignatureModel()
        {
        }

        /// <summary>A copy with its own Location, so that each page's copy can be placed apart.</summary>
        public SignatureModel(SignatureModel other)
        {
            Name = other.Name;
            Signer = other.Signer;
            Reason = other.Reason;
            Type = other.Type;
            Required = other.Required;
            Biometric = other.Biometric;
            Location = other.Location == null ? null : new LocationModel(other.Location);
            Device = other.Device;
        }

        public string Name { get; set; }

        public string Signer { get; set; }

        public string Reason { get; set; }

        public string Type { get; set; }

        public bool Required { get; set; }

        public bool Biometric { get; set; } = true;

        public LocationModel Location { get; set; }

        public DeviceModel Device { get; set; }
    }

    /// <summary>An initials area to add; the same settings as a signature area.</summary>
    public class InitialsModel : SignatureModel
    {
        public InitialsModel()
        {
        }

        public InitialsModel(InitialsModel other) : base(other)
        {
        }
    }

    /// <summary>How the signing device is chosen for one area.</summary>
    public class DeviceModel
    {
        public SignatureDeviceSelectionMode? SelectionMode { get; set; }

        public string DefaultDevice { get; set; }
    }
}
