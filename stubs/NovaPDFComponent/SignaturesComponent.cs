// Stand-in for NovaPDFComponent's Signatures component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    public class SignaturesComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{5497785E-A3F3-4F91-82BF-B4775445D717}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(SignaturesPreset);
        }
    }

    public class SignaturesPreset : Preset
    {
        public SignaturesPreset()
        {
            SystemCertificateData = new SystemCertificateData();
            FileCertificateData = new FileCertificateData();
        }

        public SignaturesPreset(SignaturesPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return SignaturesComponent.ComponentGuid; }
        }

        public CertificateType CertificateType { get; set; }

        public SystemCertificateData SystemCertificateData { get; set; }

        public FileCertificateData FileCertificateData { get; set; }

        public string Location { get; set; }

        public bool ShowGraphicalName { get; set; }

        public bool ShowGraphicalImage { get; set; }

        public string ImageFileName { get; set; }

        public NovaPDFUtils.NovaUtil.LocationType ImageLocation { get; set; }

        public string ImageUserName { get; set; }

        public string ImagePassword { get; set; }

        public bool KeepAspectRatio { get; set; }

        public int ImageOpacity { get; set; }

        public int NameOpacity { get; set; }

        public string NameColor { get; set; }

        public bool ShowCertificateName { get; set; }

        public bool ShowSigningDate { get; set; }

        public bool ShowSigningLocation { get; set; }

        public bool ShowSigningReason { get; set; }

        public string Reason { get; set; }

        public bool ShowCertificateLabels { get; set; }

        public bool ShowCertificateDetails { get; set; }

        public bool ShowContactInfo { get; set; }

        public string ContactInfo { get; set; }

        public bool UseCustomFontSize { get; set; }

        public double CustomFontSize { get; set; }

        public bool View { get; set; }

        public bool Print { get; set; }

        public bool Export { get; set; }
    }

    public enum CertificateType { SYSTEM, FILE }

    public class SystemCertificateData
    {
        public string IssuedBy { get; set; }
        public string IssuedTo { get; set; }
        public string Subject { get; set; }
        public string FriendlyName { get; set; }
        public DateTime ExpirationDate { get; set; }
    }

    public class FileCertificateData
    {
        public string CertificateFile { get; set; }
        public string CertificatePassword { get; set; }
        public string FolderUserName { get; set; }
        public string FolderPassword { get; set; }
    }
}
