// Stand-in for NovaPDFComponent's Emails component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.EmailsComponentNamespace
{
    public class EmailsComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{67DA512F-F6CA-4B6C-955F-43A74E9049EA}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(EmailsPreset);
        }
    }

    public class EmailsPreset : Preset
    {
        public EmailsPreset()
        {
        }

        public EmailsPreset(EmailsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return EmailsComponent.ComponentGuid; }
        }

        public bool Compress { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool LookupAddress { get; set; }

        public bool DeletePDF { get; set; }

        public bool AttachPDF { get; set; }

        public bool AttachOtherFiles { get; set; }

        public bool ChangeExtension { get; set; }

        public string ExtensionText { get; set; }

        public string OtherFiles { get; set; }
    }
}
