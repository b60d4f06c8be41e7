// Stand-in for NovaPDFComponent's EmailRecipients component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.EmailRecipientsComponentNamespace
{
    public class EmailRecipientsComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{A7E6FE68-12DB-429A-B28B-7D8CD192AE8F}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(EmailRecipientsPreset);
        }
    }

    public class EmailRecipientsPreset : Preset
    {
        public EmailRecipientsPreset()
        {
        }

        public EmailRecipientsPreset(EmailRecipientsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return EmailRecipientsComponent.ComponentGuid; }
        }

        public string FromAddress { get; set; }

        public string ToAddress { get; set; }

        public string CCAddress { get; set; }

        public string BCCAddress { get; set; }
    }
}
