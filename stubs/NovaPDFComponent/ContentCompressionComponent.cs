// Stand-in for NovaPDFComponent's ContentCompression component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.ContentCompressionComponentNamespace
{
    public class ContentCompressionComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{4AF19455-7E08-48AD-9A3E-B3D7125328F4}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(ContentCompressionPreset);
        }
    }

    public class ContentCompressionPreset : Preset
    {
        public ContentCompressionPreset()
        {
        }

        /// <summary>
        /// This body copies none of the twelve compression settings; any copying is left to Preset.
        /// </summary>
        public ContentCompressionPreset(ContentCompressionPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return ContentCompressionComponent.ComponentGuid; }
        }

        public bool CompressTG { get; set; }

        public CompressType CompressTypeTG { get; set; }

        public CompressLevel CompressLevelTG { get; set; }

        public bool CompressHC { get; set; }

        public CompressType CompressTypeHC { get; set; }

        public CompressLevel CompressLevelHC { get; set; }

        public bool CompressI { get; set; }

        public CompressType CompressTypeI { get; set; }

        public CompressLevel CompressLevelI { get; set; }

        public bool CompressM { get; set; }

        public CompressType CompressTypeM { get; set; }

        public CompressLevel CompressLevelM { get; set; }
    }

    public enum CompressType { LZW, FLATE }
    public enum CompressLevel { LOW, MEDIUM, HIGH }
}
