namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    /// <summary>
    /// What is known about the licence code entered in the licence dialog.
    /// </summary>
    public enum LicenceCodeState
    {
        NoCode,
        ValidCode,
        WrongCode,
        SeatFull,
        SeatBlacklist,
        SeatError,
        SeatNotFound
    }

    /// <summary>
    /// The licence mode chosen in the licence dialog.
    /// </summary>
    public enum SelectedLicence
    {
        Lite,
        Evaluation,
        Enterprise
    }
}
