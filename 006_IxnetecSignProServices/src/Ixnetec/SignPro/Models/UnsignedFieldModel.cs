/*
 * Holds an unsigned signature field's name, page and rectangle, together with the flags and
 * signing options stored on the field.
 */
using System.Windows;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Models
{
    /// <summary>A signature field not signed yet, with the signing options stored on it.</summary>
    public class UnsignedFieldModel
    {
        public string FieldName { get; set; }

        public int Page { get; set; }

        public Rect Rect { get; set; }

        public bool Revisable { get; set; }

        public bool HasAppearance { get; set; }

        public bool IsInitials { get; set; }

        public bool Required { get; set; }

        public bool Biometric { get; set; }

        /// <summary>The signatory's name.</summary>
        public string Name { get; set; }

        public string Reason { get; set; }

        public string DefaultDevice { get; set; }

        /// <summary>
        /// This is nullable, like DeviceSelectionMode below, so a field can carry no format at all
        /// instead of falling back to the enum's zero value, WISPTab.
        /// </summary>
        public SignatureFormat? Format { get; set; }

        public SignatureDeviceSelectionMode? DeviceSelectionMode { get; set; }
    }
}
