// Stand-in for NovaPDFComponent's SMTP component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.SMTPComponentNamespace
{
    public class SMTPComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{54FA76BD-63C7-4DA7-891B-DD4E4598A599}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(SMTPPreset);
        }
    }

    public class SMTPPreset : Preset
    {
        public SMTPPreset()
        {
        }

        public SMTPPreset(SMTPPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return SMTPComponent.ComponentGuid; }
        }

        public string Server { get; set; }

        public int Port { get; set; }

        public string Account { get; set; }

        public string Password { get; set; }

        public bool AuthenticationRequired { get; set; }

        public bool RequiresSSL { get; set; }
    }
}
