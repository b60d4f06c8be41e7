// Stand-in for NovaPDFComponent's ImageConversion component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.ImageConversionComponentNamespace
{
    public class ImageConversionComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{327A80F7-115B-4D14-B81D-3BD261C23AFB}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(ImageConversionPreset);
        }
    }

    public class ImageConversionPreset : Preset
    {
        public ImageConversionPreset()
        {
        }

        public ImageConversionPreset(ImageConversionPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return ImageConversionComponent.ComponentGuid; }
        }

        public bool ConvertHC { get; set; }

        public int ConvertTypeHC { get; set; }

        public bool DitherHC { get; set; }

        public DitherType DitherTypeHC { get; set; }

        public int TresholdHC { get; set; }

        public bool ConvertI { get; set; }

        public int ConvertTypeI { get; set; }

        public bool DitherI { get; set; }

        public DitherType DitherTypeI { get; set; }

        public int TresholdI { get; set; }

        public bool ConvertTG { get; set; }

        public int ConvertTypeTG { get; set; }

        public int TresholdTG { get; set; }
    }

    public enum DitherType { FLOYD_STEINBERG, HALFTONE, ORDERED }
}
