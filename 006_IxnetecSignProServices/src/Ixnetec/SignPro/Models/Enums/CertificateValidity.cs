namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>How long a new certificate is valid, shortest first.</summary>
    public enum CertificateValidity
    {
        OneWeek,
        OneMonth,
        ThreeMonths,
        SixMonths,
        OneYear,
        TwoYears,
        FiveYears,
        TenYears
    }
}
