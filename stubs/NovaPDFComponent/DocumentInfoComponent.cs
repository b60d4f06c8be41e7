// Stand-in for NovaPDFComponent's DocumentInfo component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    public class DocumentInfoComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{1FE93949-4782-44FB-B654-9D325BF7F84F}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(DocumentInfoPreset);
        }
    }

    public class DocumentInfoPreset : Preset
    {
        public DocumentInfoPreset()
        {
        }

        public DocumentInfoPreset(DocumentInfoPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return DocumentInfoComponent.ComponentGuid; }
        }

        public string DocumentAuthor { get; set; }

        public string DocumentCreator { get; set; }

        public string DocumentKeywords { get; set; }

        public string DocumentSubject { get; set; }

        public string DocumentTitle { get; set; }
    }
}
