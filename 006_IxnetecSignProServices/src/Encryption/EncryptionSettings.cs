namespace Ixnetec.SignPro.Services.Encryption
{
    /// <summary>
    /// The possible encryption algorithms (RC4 or AES for now).
    /// </summary>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// Not encrypted.
        /// </summary>
        NotEncrypted = 0,

        /// <summary>
        /// RC4 Encryption.
        /// </summary>
        RC4Encryption = 1,

        /// <summary>
        /// AES (Advanced Encryption Standard)
        /// </summary>
        AESEncryption = 2
    }

    /// <summary>
    /// The possible encryption strengths (not encrypted, 40-bit, 128-bit and 256-bit).
    /// </summary>
    public enum EncryptionStrength
    {
        /// <summary>
        /// No encryption.
        /// </summary>
        NotEncrypted = 0,

        /// <summary>
        /// Key length of 40-bit.
        /// </summary>
        FortyBit = 40,

        /// <summary>
        /// Key length of 128-bit.
        /// </summary>
        OneTwoEightBit = 128,

        /// <summary>
        /// Key length of 256-bit.
        /// </summary>
        TwoFiveSixBit = 256
    }
}
