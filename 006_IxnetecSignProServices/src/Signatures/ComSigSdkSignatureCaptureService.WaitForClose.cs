using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxnetecSignatureCaptureLibrary;

namespace Ixnetec.SignPro.Services.Signatures
{
    public partial class ComSigSdkSignatureCaptureService
    {
        /// <summary>
        /// Waits until the capture window is closed and gives its result. The window belongs to the
        /// calling thread, so its messages are processed here while its status is pending; the task
        /// returned has completed, and reading its Result does not block.
        /// </summary>
        private static Task<CaptureResult> WaitForCaptureWindowClose(CaptureWindow captureWindow)
        {
            while (true)
            {
                captureWindow.GetStatus(out CaptureResult result, out _);
                if (result != CaptureResult.CaptureResult_Pending)
                    return Task.FromResult(result);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
