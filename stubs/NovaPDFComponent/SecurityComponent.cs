// Stand-in for NovaPDFComponent's Security component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    public class SecurityComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{61151871-FA91-489F-B82B-109738E886A1}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(SecurityPreset);
        }
    }

    public class SecurityPreset : Preset
    {
        public SecurityPreset()
        {
        }

        public SecurityPreset(SecurityPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return SecurityComponent.ComponentGuid; }
        }

        public string UserPassword { get; set; }

        public string OwnerPassword { get; set; }

        public bool ModifyAnnotations { get; set; }

        public bool ExtractText { get; set; }

        public bool AdvancedExtract { get; set; }

        public bool AdvancedFill { get; set; }

        public bool ModifyDocument { get; set; }

        public bool AssembleDocument { get; set; }

        public bool PrintDocument { get; set; }

        public bool PrintHighResolution { get; set; }

        public EncryptionLevel SelectedEncryptionLevel { get; set; }
    }

    public enum EncryptionLevel { UP_ACRO_128, ACRO_128 }
}
