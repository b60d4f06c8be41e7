// Stand-in for NovaPDFComponent's ImageDownsampling component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    public class ImageDownsamplingComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{E21AFC76-204E-4F62-B821-4B6BD4E2A2FD}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(ImageDownsamplingPreset);
        }
    }

    public class ImageDownsamplingPreset : Preset
    {
        public ImageDownsamplingPreset()
        {
        }

        public ImageDownsamplingPreset(ImageDownsamplingPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return ImageDownsamplingComponent.ComponentGuid; }
        }

        public bool DownsampleHC { get; set; }

        public int ResolutionHC { get; set; }

        public DownsampleType DownsampleTypeHC { get; set; }

        public bool DownsampleI { get; set; }

        public int ResolutionI { get; set; }

        public DownsampleType DownsampleTypeI { get; set; }

        public bool DownsampleM { get; set; }

        public int ResolutionM { get; set; }

        public DownsampleType DownsampleTypeM { get; set; }
    }

    public enum DownsampleType { AVERAGE, BICUBIC, SUBSAMPLING }
}
