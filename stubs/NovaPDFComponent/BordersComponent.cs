// Stand-in for NovaPDFComponent's Borders component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.BordersComponentNamespace
{
    public class BordersComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{9F442DC7-725F-489F-A826-8B0F0A7A7B97}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(BordersPreset);
        }
    }

    public class BordersPreset : Preset
    {
        public BordersPreset()
        {
        }

        /// <summary>
        /// This body copies no border settings; any copying is left to Preset.
        /// </summary>
        public BordersPreset(BordersPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return BordersComponent.ComponentGuid; }
        }

        public BorderStyle BorderStyle { get; set; }

        public double BorderWidth { get; set; }

        public string BorderColor { get; set; }
    }

    public enum BorderStyle { SOLID, DASHED, BEVELED, INSET, UNDERLINE }
}
