// Stand-in for NovaPDFComponent's TextWatermarks component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.TextWatermarksComponentNamespace
{
    public class TextWatermarksComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{AA7920F2-7CCF-4D9C-88AB-B95C96A9E1E7}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(TextWatermarksPreset);
        }
    }

    public class TextWatermarksPreset : Preset
    {
        public TextWatermarksPreset()
        {
        }

        public TextWatermarksPreset(TextWatermarksPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return TextWatermarksComponent.ComponentGuid; }
        }

        public string WatermarkText { get; set; }

        public string FontName { get; set; }

        public double FontSize { get; set; }

        public NovaPDFUtils.NovaUtil.FontType FontType { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool Outline { get; set; }

        public int Opacity { get; set; }

        public string Color { get; set; }

        public bool View { get; set; }

        public bool Print { get; set; }

        public bool Export { get; set; }
    }
}
