using System;

namespace Ixnetec.SignPro.Models.Contracts
{
    /// <summary>A signed signature field and what its signature says.</summary>
    public interface ISignedFieldInfo : IPdfRenderableItemInfo
    {
        string SignatoryName { get; }

        string Reason { get; }

        string DigitalId { get; }

        DateTime SigningTime { get; }

        bool IsValid { get; }

        bool HasUpdates { get; }
    }
}
