// Stand-in for NovaPDFComponent's Links component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.LinksComponentNamespace
{
    public class LinksComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{BEE1D510-0728-4A1A-A019-F9C48DF8B3DB}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(LinksPreset);
        }
    }

    public class LinksPreset : Preset
    {
        public LinksPreset()
        {
        }

        public LinksPreset(LinksPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return LinksComponent.ComponentGuid; }
        }

        public bool DetectFileNames { get; set; }

        public bool CheckFileExists { get; set; }

        public bool Underline { get; set; }

        public bool OverwriteColor { get; set; }

        public string LinkBorderColor { get; set; }
    }
}
