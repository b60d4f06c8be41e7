// Stand-in for NovaPDFComponent's SendEmails component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.SendEmailsComponentNamespace
{
    public class SendEmailsComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{AEF395B5-C9F9-4F05-83FF-A5607CDB056D}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(SendEmailsPreset);
        }
    }

    public class SendEmailsPreset : Preset
    {
        public SendEmailsPreset()
        {
        }

        public SendEmailsPreset(SendEmailsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return SendEmailsComponent.ComponentGuid; }
        }

        public SendEmailsAction SendAction { get; set; }
    }

    public enum SendEmailsAction { ATTACH, REPLACE_TXT, EMPTY }
}
