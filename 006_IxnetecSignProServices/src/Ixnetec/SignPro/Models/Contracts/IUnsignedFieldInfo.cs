using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Models.Contracts
{
    /// <summary>A signature field not signed yet, with what its signing should use.</summary>
    public interface IUnsignedFieldInfo : IPdfRenderableItemInfo
    {
        string SignatoryName { get; }

        string Reason { get; }

        SignatureFormat? SignatureFormat { get; }

        SignatureDeviceSelectionMode? DeviceSelectionMode { get; }

        string DefaultDevice { get; }
    }
}
