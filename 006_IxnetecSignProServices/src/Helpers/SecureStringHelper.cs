/*
 * Converts between SecureString and plain strings through unmanaged buffers that are zeroed and
 * freed in finally blocks. Also compares two SecureStrings without building managed strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ixnetec.SignPro.Services.Helpers
{
    public static class SecureStringHelper
    {
        /// <summary>
        /// Copies both values to BSTRs and reads the 4-byte length prefix just before each buffer,
        /// which counts bytes, so "ab" has length 4. Unequal lengths, or the first differing byte,
        /// return false. Both BSTRs are zeroed and freed even on an early return.
        /// </summary>
        public static bool ComparePasswords(SecureString ss1, SecureString ss2)
        {
            IntPtr bstr1 = IntPtr.Zero, bstr2 = IntPtr.Zero;
            try
            {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                int length1 = Marshal.ReadInt32(bstr1, -4);
                int length2 = Marshal.ReadInt32(bstr2, -4);
                if (length1 == length2)
                {
                    for (int x = 0; x < length1; ++x)
                    {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);
                        if (b1 != b2) return false;
                    }
                }
                else return false;
                return true;
            }
            finally
            {
                if (bstr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr2);
                if (bstr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr1);
            }
        }

        /// <summary>
        /// Null and empty both give null, not an empty string. PdfEngineHelper passes that null on
        /// as the document password.
        /// </summary>
        public static string SecureStringToString(SecureString str)
        {
            if (str == null || str.Length == 0)
            {
                return null;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(str);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// Null or empty input gives an empty SecureString, which SecureStringToString turns back
        /// into null.
        /// </summary>
        public static SecureString StringToSecureString(string str)
        {
            SecureString secureString = new SecureString();

            if (!string.IsNullOrEmpty(str))
            {
                foreach (char c in str.ToCharArray())
                {
                    secureString.AppendChar(c);
                }
            }

            return secureString;
        }
    }
}
