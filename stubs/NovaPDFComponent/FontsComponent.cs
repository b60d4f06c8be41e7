// Stand-in for NovaPDFComponent's Fonts component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.FontsComponentNamespace
{
    public class FontsComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{4964CF71-6FF6-47A8-8B6E-3DBFD736EAE8}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(FontsPreset);
        }
    }

    public class FontsPreset : Preset
    {
        public FontsPreset()
        {
            FontInfoList = new List<FontInfo>();
        }

        public FontsPreset(FontsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return FontsComponent.ComponentGuid; }
        }

        public bool EmbedAllUsedFonts { get; set; }

        public bool EmbedFontSubsets { get; set; }

        public bool ForceEmbeddingOfProtectedFonts { get; set; }

        public List<FontInfo> FontInfoList { get; set; }
    }

    public class FontInfo
    {
        public string FontName { get; set; }
        public bool AlwaysEmbedFont { get; set; }
        public bool NeverEmbedFont { get; set; }
    }
}
