using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;

using System;
using System.Collections.Generic;

using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.Helpers;

using IxnetecPDFSDK;
using PdfUserAccessPermission = Patagames.Pdf.Enums.PdfUserAccessPermission;


namespace Ixnetec.SignPro.Services.Permissions
{
    /// <summary>
    /// PDF Permission Service. This class takes a PDF Document and decodes all the permissions (whether the document can be annotated, signed, etc).
    /// </summary>
    public class PdfPermissionService : IPdfPermissionService<PdfDocumentModel>
    {
        /// <summary>
        /// Every flag is recomputed in Initialize; the getters throw until Initialize has run once.
        /// </summary>
        private bool _hasSignPermission = false;
        private bool _hasSignPreDefinedPermission = false;
        private bool _hasAnnotatePermission = false;
        private bool _hasFormFillPermission = false;
        private bool _hasPrintPermission = false;
        private bool _hasPrintHqPermission = false;
        private CertificationLevel _docMdpCertificationLevel = CertificationLevel.NoCertification;

        /// <summary>
        ///  Gets the CertificationLevel for the current PDF document if this has been approved in advanced.
        /// </summary>
        public CertificationLevel DocMdpCertificationLevel
        {
            get
            {
                if(!IsInitialized)
                    throw new ObjectNotInitializedException();

                return _docMdpCertificationLevel;
            }
        }

        /// <summary>
        ///  Initialize the PdfPermissionService class instance.
        /// </summary>
        public PdfPermissionService() { }

        /// <summary>
        /// Have the document permissions been decoded yet.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Does this instance of SignPro have been given permission to sign to the document (open permission set with the appropriate bit set).
        /// </summary>
        public bool HasSignPermission
        {
            get
            {
                if(!IsInitialized)
                    throw new ObjectNotInitializedException();

                return _hasSignPermission;
            }
        }

        /// <summary>
        /// Does this instance of SignPro have been given permission to annotate to the document (open permission set with the appropriate bit set).
        /// </summary>
        public bool HasAnnotatePermission
        {
            get
            {
                if(!IsInitialized)
                    throw new ObjectNotInitializedException();

                return _hasAnnotatePermission;
            }
        }

        /// <summary>
        /// Does this instance of SignPro have been given permission to fill forms in the document (open permission set with the appropriate bit set).
        /// </summary>
        public bool HasFormFillPermission
        {
            get
            {
                if(!IsInitialized)
                    throw new ObjectNotInitializedException();

                return _hasFormFillPermission;
            }
        }

        /// <summary>
        /// Does this instance of SignPro have been given permission to print the document (open permission set with the appropriate bit set).
        /// </summary>
        public bool HasPrintPermission
        {
            get
            {
                if(!IsInitialized)
                    throw new ObjectNotInitializedException();

                return _hasPrintPermission;
            }
        }

        /// <summary>
        /// Does this instance of SignPro have been given permission to print the document in high quality (open permission set with the appropriate bit set).
        /// </summary>
        public bool HasPrintHqPermission
        {
            get
            {
                if(!IsInitialized)
                    throw new ObjectNotInitializedException();

                return _hasPrintHqPermission;
            }
        }

        /// <summary>
        /// Decode the permissions in the current document.
        /// </summary>
        /// <param name="pdfDoc">The document with the permissions</param>
        public void Initialize(PdfDocumentModel pdfDoc)
        {
            // The certification level is read only for signed documents. An unsigned document
            // always counts as NoCertification.
            _docMdpCertificationLevel = pdfDoc.IsSigned ? GetCertificationLevel(pdfDoc.Document) : CertificationLevel.NoCertification;

            // Note that DocMdp levels 0-3 imply various permission level (see Table 253 - PDF Specification 1.7).
            _hasSignPermission = !pdfDoc.IsSigned || _docMdpCertificationLevel == CertificationLevel.NoCertification || _docMdpCertificationLevel == CertificationLevel.AllowFormFillAndSigning || _docMdpCertificationLevel == CertificationLevel.AllowFormFillSigningAndAnnotating;
            _hasAnnotatePermission = !pdfDoc.IsSigned || _docMdpCertificationLevel == CertificationLevel.NoCertification || _docMdpCertificationLevel == CertificationLevel.AllowFormFillSigningAndAnnotating;
            // Form filling is refused only for the NoChanges level. Any other level, and any
            // unsigned document, allows it.
            _hasFormFillPermission = _docMdpCertificationLevel != CertificationLevel.NoChanges;
            // Printing is not limited by certification; only the access flags below can turn it
            // off.
            _hasPrintPermission = true;
            _hasPrintHqPermission = true;

            PdfUserAccessPermission openPermissions = pdfDoc.Document.Permission;
            using(PDFEngine engine = PdfEngineHelper.Create(pdfDoc))
            {
                uint permissions = ((uint)engine.getDocumentInfo().permissions.getPermissions());
                // A value with all bits set, in either the 32-bit or the 24-bit form, is treated
                // as no restriction and the flags are left as they are. Any other value narrows
                // the results using the document's access flags.
                if(permissions != uint.MaxValue && permissions != 16777215)
                {
                    engine.getDocumentInfo().permissions.getPermissions();
                    // Signing needs both PermitModifyDocument and PermitAnnotations in addition to
                    // the certification check. With &=, the flags can only remove a permission
                    // that certification granted, never add one.
                    _hasSignPermission &= openPermissions.HasFlag(PdfUserAccessPermission.PermitModifyDocument) && openPermissions.HasFlag(PdfUserAccessPermission.PermitAnnotations);
                    // _hasSignPreDefinedPermission starts false and is only ever combined with &=,
                    // so it stays false.
                    _hasSignPreDefinedPermission &= (openPermissions.HasFlag(PdfUserAccessPermission.PermitFillForms) || openPermissions.HasFlag(PdfUserAccessPermission.PermitAnnotations) || openPermissions.HasFlag(PdfUserAccessPermission.PermitModifyDocument));
                    _hasAnnotatePermission &= openPermissions.HasFlag(PdfUserAccessPermission.PermitAnnotations);
                    _hasFormFillPermission &= (openPermissions.HasFlag(PdfUserAccessPermission.PermitFillForms) || openPermissions.HasFlag(PdfUserAccessPermission.PermitAnnotations) || openPermissions.HasFlag(PdfUserAccessPermission.PermitModifyDocument));
                    _hasPrintPermission &= openPermissions.HasFlag(PdfUserAccessPermission.PermitPrint);
                    _hasPrintHqPermission &= openPermissions.HasFlag(PdfUserAccessPermission.PermitHighQualityPrint);
                }
            }

            // Set last, so the getters keep throwing if any step above throws.
            IsInitialized = true;
        }

        // Helper to get certification level.
        private CertificationLevel GetCertificationLevel(PdfDocument pdfDoc)
        {
            // Stays 0 when no DocMDP reference is found, and is then cast to the level with value
            // 0.
            int certificationLevel = 0;
            try
            {
                PdfTypeDictionary rootDict = pdfDoc.Root;
                // A document with no Perms or DocMDP entry is not certified, even when it is
                // signed.
                if(!rootDict.ContainsKey("Perms") || !rootDict["Perms"].TryAs<PdfTypeDictionary>().ContainsKey("DocMDP"))
                    return CertificationLevel.NoCertification;

                // https://pdfium-net.com/articles/getting-digital-signature-info/#signature-digest
                PdfTypeArray referenceArray = rootDict["Perms"].TryAs<PdfTypeDictionary>()?["DocMDP"]?.As<PdfTypeDictionary>(true)?.GetBy("Reference")?.As<PdfTypeArray>(true);
                if(referenceArray is PdfTypeArray arr)
                {
                    foreach(var reference in arr)
                    {
                        // References whose TransformMethod is missing or different are skipped. If
                        // several references match, the last one sets the level.
                        string transformMethodStr = reference?.As<PdfTypeDictionary>(true).GetStringBy("TransformMethod")??"";
                        if(transformMethodStr == "DocMDP")
                        {
                            PdfTypeDictionary transformParams = reference.TryAs<PdfTypeDictionary>()?["TransformParams"]?.As<PdfTypeDictionary>(true);
                            // P is the DocMDP permission number. When TransformParams or P is
                            // missing, the value defaults to 0.
                            certificationLevel = transformParams?.As<PdfTypeDictionary>(true).GetIntegerBy("P") ?? 0;
                        }
                    }
                }
            }
            catch(KeyNotFoundException)
            {
                // A missing key while walking the dictionaries is reported as an uncertified
                // document, not as a general error.
                throw new DocumentNotCertifiedException("Document is not certified.");
            }
            catch(Exception ex)
            {
                // Every other failure is wrapped, so callers see this message with the original
                // error as its inner exception.
                throw new Exception("Error getting document certification level.", ex);
            }
            return (CertificationLevel)certificationLevel;
        }
    }
}
