/*
 * Reports a PDF's encryption details once Initialize has been given the document: the algorithm,
 * its strength, which passwords exist, which password opened it, and a readable summary.
 */
namespace Ixnetec.SignPro.Services.Encryption
{
    public interface IEncryptionService<in T>
    {
        void Initialize(T pdf);

        bool IsInitialized { get; }
        EncryptionAlgorithm EncryptionAlgorithm { get; }
        EncryptionStrength EncryptionStrength { get; }
        bool HasUserPassword { get; }
        bool HasOwnerPassword { get; }
        bool OpenedWithUserPassword { get; }
        bool OpenedWithOwnerPassword { get; }
        string FriendlyEncryptionString { get; }
    }
}
