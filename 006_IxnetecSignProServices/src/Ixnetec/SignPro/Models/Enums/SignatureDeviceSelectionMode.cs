namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>
    /// How the signature device is chosen: None (no choice offered), Auto (the first device),
    /// Preferred (the default device, else the first), AskEachTime (ask, with the default device
    /// preselected) or User (ask, nothing preselected). The device service's names are aliases:
    /// AutoSelection, DefaultSelection and DeferredSelection. ToString() gives the first names (the
    /// names within a value are declared in the order that makes the runtime's lookup land on them).
    /// </summary>
    public enum SignatureDeviceSelectionMode
    {
        None = 0,
        Auto = 1, AutoSelection = 1,
        Default = 2, Preferred = 2, DefaultSelection = 2,
        AskEachTime = 3, DeferredSelection = 3,
        User = 4
    }
}
