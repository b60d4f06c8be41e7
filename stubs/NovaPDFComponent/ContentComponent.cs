// Stand-in for NovaPDFComponent's Content component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.ContentComponentNamespace
{
    public class ContentComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{FC4A8291-E1C9-4448-B8D8-152445009D12}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(ContentPreset);
        }
    }

    public class ContentPreset : Preset
    {
        public ContentPreset()
        {
        }

        /// <summary>
        /// This preset declares no settings of its own.
        /// </summary>
        public ContentPreset(ContentPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return ContentComponent.ComponentGuid; }
        }
    }
}
