using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.WinForms;

using System;
using System.Drawing.Printing;
using System.Printing;
using System.Security;
using System.Windows.Forms;

namespace Ixnetec.SignPro.Services.Printing
{
    [Serializable]
    public class SignProPrinterException : Exception
    {
        public SignProPrinterException() : base(Ixnetec.SignPro.Services.Properties.Resources.PrintErrorMsg1) { }
    }


    /// <summary>
    /// Rendering a PdfDocument using PdFiumNet for the actual printing. Using the Windows.Forms for the dialogs
    /// (less suitable than the WPF way).
    /// </summary>
    class WinFormsPdFiumPrintService : IPrintService<PdfDocument>
    {
        public void PrintDocument(PdfDocument document, string documentName, SecureString documentPassword)
        {
            // Mode Fit with AutoCenter scales each page to the paper and centres it; the zero
            // margins below let it use the full sheet.
            PdfPrintDocument pdfDoc = new PdfPrintDocument(document, 0)
            {
                DocumentName = documentName,
                PrintSizeMode = PrintSizeMode.Fit,
                AutoCenter = true
            };
            pdfDoc.DefaultPageSettings.Margins.Left = 0;
            pdfDoc.DefaultPageSettings.Margins.Top = 0;

            PrintDialog printDialog = new PrintDialog
            {
                AllowCurrentPage = true,
                AllowSomePages = true,
                AllowSelection = false,
                UseEXDialog = true,
                Document = pdfDoc
            };
            // Nothing is printed or checked unless the user confirms the dialog.
            if(printDialog.ShowDialog() == DialogResult.OK)
            {
                // validate that the selected printer isn't sign pro PDF printer
                string queueDriverName = "";
                // The driver lookup can fail, for example on a printer queue that is not local.
                // Failure leaves the driver name empty, so only the printer-name test below can
                // reject the job.
                try
                {
                    LocalPrintServer localPrintServer = new LocalPrintServer();
                    PrintQueue printQueue = localPrintServer.GetPrintQueue(pdfDoc.PrinterSettings.PrinterName);
                    queueDriverName = printQueue.QueueDriver.Name;
                }
                catch(Exception)
                {
                    // silently fail finding the driver name but allow it to print as normal
                }
                // Rejects the app's internal PDF printer, either by its exact display name or by
                // its driver name. The check is case-sensitive, and a renamed queue is caught only
                // by the driver test.
                if(pdfDoc.PrinterSettings.PrinterName == "sign pro PDF" || (queueDriverName.Trim().Length > 0 && queueDriverName.Contains("novaPDF")))
                {
                    // Thrown after the dialog has closed; the caller must catch it to show the
                    // message. No page has been printed at this point.
                    throw new SignProPrinterException();
                }
                
                pdfDoc.Print();
            }
        }
    }
}
