// Stand-in for CryptUtil's NovaCryptUtil (the driver's string encryption can't be had): it is no
// working cipher; both calls give an empty string, so no encrypted text is read or written here.
namespace CryptUtil
{
    public static class NovaCryptUtil
    {
        public static string DecryptString(string text, string key)
        {
            return string.Empty;
        }

        public static string EncryptString(string text, string key)
        {
            return string.Empty;
        }
    }
}
