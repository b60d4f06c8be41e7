// Stand-in for NovaPDFComponent's NovaProfile component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.NovaProfileComponentNamespace
{
    public class NovaProfileComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(NovaProfilePreset);
        }
    }

    public class NovaProfilePreset : Preset
    {
        public NovaProfilePreset()
        {
        }

        public NovaProfilePreset(NovaProfilePreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return NovaProfileComponent.ComponentGuid; }
        }

        public bool OpenDefaultViewer { get; set; }

        public bool RunApplication { get; set; }

        public bool EnableContentCompression { get; set; }

        public bool EnableImageDownsampling { get; set; }

        public bool EnableImageConversion { get; set; }

        public bool EnableLinksDetection { get; set; }

        public bool EnableBookmarks { get; set; }

        public bool EnableSecurity { get; set; }

        public bool EnableSendEmails { get; set; }

        public PDFVersionListIndex PDFVersion { get; set; }

        public bool PDFARGB { get; set; }

        public PDFAVersion PDFAVersion { get; set; }
    }

    public enum PDFVersionListIndex { PDF_1_3, PDF_1_4, PDF_1_5, PDF_1_6, PDF_1_7 }
    public enum PDFAVersion { NONE, A1B }
}
