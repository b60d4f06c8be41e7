/*
 * Tests an HRESULT-style status code, where zero and positive values count as success.
 */
namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    internal class Hresult
    {
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }
}
