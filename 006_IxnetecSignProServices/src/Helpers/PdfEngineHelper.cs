/*
 * Moves a document between the PdfDocument held in a PdfDocumentModel and a PDFEngine. It saves
 * one side to bytes in memory and loads them into the other, passing the model's SecureString
 * password as plain text, which is null when the password is empty.
 */
using Ixnetec.SignPro.Models;
using Patagames.Pdf.Net;
using Patagames.Pdf.Enums;
using System.IO;
using IxnetecPDFSDK;
using System.Security;

namespace Ixnetec.SignPro.Services.Helpers
{
    public class PdfEngineHelper
    {
        /// <summary>
        /// A signed document is saved incrementally, so the bytes its signatures cover are kept and
        /// changes are appended. An unsigned one is rewritten in full.
        /// </summary>
        public static IxnetecPDFSDK.PDFEngine Create(PdfDocumentModel pdfDocumentModel)
        {
            PDFEngine pdfDocument = new PDFEngine();
            MemoryStream memoryStream = new MemoryStream();

            pdfDocumentModel.Document.Save(memoryStream, pdfDocumentModel.IsSigned ? SaveFlags.Incremental : SaveFlags.NoIncremental);
            pdfDocument.LoadDocument(memoryStream, SecureStringHelper.SecureStringToString(pdfDocumentModel.DocumentPassword));

            return pdfDocument;
        }

        /// <summary>
        /// The new model holds the same SecureString instance and takes its signed flag from the
        /// engine.
        /// </summary>
        public static PdfDocumentModel CreateDocumentModel(IxnetecPDFSDK.PDFEngine pdfEngine, SecureString docPassword)
        {
            MemoryStream memoryStream = new MemoryStream(pdfEngine.saveDocument());

            PdfDocumentModel pdfDocumentModel = new PdfDocumentModel(PdfDocument.Load(memoryStream,
                new PdfForms(),
                SecureStringHelper.SecureStringToString(docPassword),
                true),
                docPassword,
                pdfEngine.isSigned());

            return pdfDocumentModel;
        }
    }
}
