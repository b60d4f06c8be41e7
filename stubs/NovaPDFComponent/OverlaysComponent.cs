// Stand-in for NovaPDFComponent's Overlays component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.OverlaysComponentNamespace
{
    public class OverlaysComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{A403140C-1519-4E28-8841-C0C7BF624F60}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(OverlaysPreset);
        }
    }

    public class OverlaysPreset : Preset
    {
        public OverlaysPreset()
        {
        }

        public OverlaysPreset(OverlaysPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return OverlaysComponent.ComponentGuid; }
        }

        public string OverlayFile { get; set; }

        public NovaPDFUtils.NovaUtil.LocationType Location { get; set; }

        public string OverlayPassword { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public int OverlayRepeat { get; set; }
    }
}
