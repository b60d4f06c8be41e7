// Stands in for the maker's signing engine (IxnetecPDFSDK): makes the detached CMS signature
// (adbe.pkcs7.detached) of the signed bytes, with the key of a PFX certificate through BouncyCastle,
// or through the caller's SignExternal callback.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace IxnetecPDFSDK
{
    internal sealed class CmsSignature
    {
        private readonly Func<byte[], byte[]> _sign;

        private CmsSignature(Func<byte[], byte[]> sign)
        {
            _sign = sign;
        }

        /// <summary>Signs with the first key of the PFX and its certificate chain; SHA-256.</summary>
        public static CmsSignature FromPfx(byte[] pfx, string password)
        {
            if (pfx == null)
                throw new ArgumentNullException("pfxCertificate", "Neither a certificate nor an external signer was given.");
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            try
            {
                store.Load(new MemoryStream(pfx, false), (password ?? "").ToCharArray());
            }
            catch (IOException e)
            {
                throw new ArgumentException("The certificate can't be opened with this password.", "certificatePassword", e);
            }
            string alias = store.Aliases.FirstOrDefault(store.IsKeyEntry)
                           ?? throw new ArgumentException("The certificate holds no private key.", "pfxCertificate");
            AsymmetricKeyParameter key = store.GetKey(alias).Key;
            X509Certificate[] chain = store.GetCertificateChain(alias).Select(entry => entry.Certificate).ToArray();
            return new CmsSignature(data =>
            {
                var generator = new CmsSignedDataGenerator();
                generator.AddSigner(key, chain[0], CmsSignedGenerator.DigestSha256);
                generator.AddCertificates(CollectionUtilities.CreateStore(chain));
                return generator.Generate(new CmsProcessableByteArray(data), false).GetEncoded();
            });
        }

        /// <summary>Hands the bytes to the callback in native memory; it answers the CMS signature as hex.</summary>
        public static CmsSignature External(SignExternal signExternal) =>
            new CmsSignature(data =>
            {
                IntPtr buffer = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
                try
                {
                    Marshal.Copy(data, 0, buffer, data.Length);
                    string hex = signExternal(buffer, data.Length);
                    if (string.IsNullOrEmpty(hex))
                        throw new InvalidOperationException("The external signer gave no signature.");
                    return FromHex(hex);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            });

        public byte[] Sign(byte[] data) => _sign(data);

        internal static byte[] FromHex(string hex)
        {
            if (hex.Length % 2 == 1)
                hex += "0";
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }
    }
}
