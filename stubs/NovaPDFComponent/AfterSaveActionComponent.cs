// Stand-in for NovaPDFComponent's AfterSaveAction component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
    public class AfterSaveActionComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{E6A983D0-354F-4A12-8541-3FDB51E52464}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(AfterSaveActionPreset);
        }
    }

    public class AfterSaveActionPreset : Preset
    {
        public AfterSaveActionPreset()
        {
        }

        /// <summary>
        /// This body copies none of the properties below; any copying is left to Preset's
        /// constructor.
        /// </summary>
        public AfterSaveActionPreset(AfterSaveActionPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return AfterSaveActionComponent.ComponentGuid; }
        }

        public string ApplicationFile { get; set; }

        public string CommandLineParameters { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
