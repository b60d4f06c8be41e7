using System.Drawing;
using Ixnetec.SignPro.Services.Licensing;

namespace Ixnetec.SignPro.Services.StuIdle
{
    /// <summary>
    /// The result of showing an idle image on an STU tablet.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// The idle image is disabled.
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// No tablet was found.
        /// </summary>
        StuNotFound = 1,

        /// <summary>
        /// No image URI was configured.
        /// </summary>
        ImageNotFound = 2,

        /// <summary>
        /// Image is being shown.
        /// </summary>
        ImageShown = 3,
    }

    /// <summary>
    /// Shows an idle image on an STU tablet and reports the outcome as a Status value rather than
    /// throwing an exception.
    /// </summary>
    public interface IStuIdleService
    {
        /// <summary>
        /// Shows an idle image on tablet's LCD allowing user to start signature capture.
        /// </summary>
        /// <returns>The result of attempting to show the idle message.</returns>
        Status ShowImage(ILicenseService licenseService);
    }
}
