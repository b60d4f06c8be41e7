/*
 * Adds empty signature fields to a PDF. CreateSignatureArea maps the caller's rectangle through
 * the page rotation and has CreateSignatureFormField add a combined signature field and widget
 * annotation to the AcroForm and the page. It then stores the area's options under custom wgss_
 * keys on that dictionary and returns them in an UnsignedFieldModel. CreateSignatureFormField
 * creates the AcroForm and its Fields array when missing, picks an unused default name, and sets
 * SigFlags when it is absent or 0. Failures in either method surface as SignatureException.
 */
using System;
using System.Collections.Generic;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.Extensions;

namespace Ixnetec.SignPro.Services.Helpers
{
    class PdfSignatureHelper
    {
        /// <summary>
        /// Boolean keys are written only for the less usual value: Revisable and Biometric when
        /// false, Initials and Required when true. Text keys are written only when non-empty or
        /// non-null, so an absent key means the argument had its usual value.
        /// </summary>
        private const string CustomRequiredKey = "wgss_Required";
        private const string CustomInitialsKey = "wgss_Initials";
        private const string CustomRevisableKey = "wgss_Revisable";
        private const string CustomSignatoryKey = "wgss_SignatoryName";
        private const string CustomReasonKey = "wgss_SigningReason";
        private const string CustomTypeKey = "wgss_SigningType";
        private const string CustomBiometricKey = "wgss_Biometric";
        private const string CustomDeviceSelectionModeKey = "wgss_DeviceSelectionMode";
        private const string CustomDefaultDeviceKey = "wgss_DefaultDevice";

        /// <summary>
        /// Returns false and leaves unsignedField at its defaults when pdfDoc is null; otherwise
        /// returns true once the field exists. Any exception, including a SignatureException from
        /// CreateSignatureFormField, is wrapped in a new SignatureException.
        /// </summary>
        public static bool CreateSignatureArea(PdfDocument pdfDoc, int page, FS_RECTF rect, bool isAreaRevisable,
                                                string signatoryName, string signatoryReason, 
                                                out UnsignedFieldModel unsignedField, bool isInitialsArea = false, string fieldName = "",
                                                bool isRequired = false, SignatureFormat? signatureFormat = null, bool isBiometric = true, 
                                                SignatureDeviceSelectionMode? deviceSelectionMode = null, string defaultDevice = "")
        {
            bool created = false;

            unsignedField = new UnsignedFieldModel();

            try
            {
                if (pdfDoc != null)
                {
                    PdfPage pdfPage = pdfDoc.Pages[page];

                    // Compute rectangle transform matrix
                    FS_MATRIX matrix = new FS_MATRIX(1f, 0f, 0f, 1f, 0f, 0f);

                    // Each rotated case turns by the page's angle in radians (a quarter, half or
                    // three-quarter turn). It then translates by the page height or width so the
                    // rotated rectangle lands back in positive page coordinates; the half turn is
                    // made about the page centre. Rotate0 keeps the identity matrix.
                    switch (pdfPage.Rotation) // Rotate the matrix depending on the rotation of the page
                    {
                        case PageRotate.Rotate90:
                            matrix.Rotate(1.57079637f, false);
                            matrix.Translate(pdfPage.Height, 0f, false);
                            break;
                        case PageRotate.Rotate180:
                            matrix.Translate(-pdfPage.Width / 2, -pdfPage.Height / 2, false);
                            matrix.Rotate(3.14159274f, false);
                            matrix.Translate(pdfPage.Width / 2, pdfPage.Height / 2, false);
                            break;
                        case PageRotate.Rotate270:
                            matrix.Rotate(4.712389f, false);
                            matrix.Translate(0, pdfPage.Width, false);
                            break;
                        default:
                            break;
                    }

                    // From here on rect holds the transformed coordinates. That value is written
                    // to the field's Rect and returned in unsignedField.Rect.
                    matrix.TransformRect(ref rect);

                    PdfTypeDictionary newAnnotationFormField = CreateSignatureFormField(pdfDoc, page, rect, fieldName);
                    if (newAnnotationFormField != null)
                    {
                        if (!isAreaRevisable)
                        {
                            // If not relevant, no need to be added
                            newAnnotationFormField.SetBooleanAt(CustomRevisableKey, false);
                        }

                        if (!string.IsNullOrEmpty(signatoryName))
                        {
                            newAnnotationFormField.SetAt(CustomSignatoryKey,
                                PdfTypeString.Create(signatoryName, true));
                        }

                        if (!string.IsNullOrEmpty(signatoryReason))
                        {
                            newAnnotationFormField.SetAt(CustomReasonKey,
                                PdfTypeString.Create(signatoryReason, true));
                        }

                        if (isInitialsArea)
                        {
                            // If not relevant, no need to be added
                            newAnnotationFormField.SetBooleanAt(CustomInitialsKey, true);
                        }

                        if (isRequired)
                        {
                            // If not relevant, no need to be added
                            newAnnotationFormField.SetBooleanAt(CustomRequiredKey, true);
                        }

                        if (signatureFormat != null)
                        {
                            newAnnotationFormField.SetAt(CustomTypeKey,
                                PdfTypeString.Create(Enum.GetName(typeof(SignatureFormat), signatureFormat), true));
                        }

                        if (!isBiometric)
                        {
                            // If not relevant, no need to be added
                            newAnnotationFormField.SetBooleanAt(CustomBiometricKey, false);
                        }

                        if (deviceSelectionMode != null)
                        {
                            newAnnotationFormField.SetAt(CustomDeviceSelectionModeKey,
                                PdfTypeString.Create(Enum.GetName(typeof(SignatureDeviceSelectionMode), deviceSelectionMode), true));
                        }

                        if (!string.IsNullOrEmpty(defaultDevice))
                        {
                            newAnnotationFormField.SetAt(CustomDefaultDeviceKey,
                                PdfTypeString.Create(defaultDevice, true));
                        }

                        // Name and Reason are read back from the dictionary instead of taken from
                        // the arguments, so each is empty exactly when its key was not written.
                        unsignedField.FieldName = newAnnotationFormField.ContainsKey("T") ? newAnnotationFormField.GetStringBy("T") : string.Empty;
                        unsignedField.Page = page;
                        unsignedField.Rect = rect.ToRect();
                        unsignedField.Revisable = isAreaRevisable;
                        unsignedField.Name = newAnnotationFormField.ContainsKey(CustomSignatoryKey) ? newAnnotationFormField.GetUnicodeBy(CustomSignatoryKey) : string.Empty;
                        unsignedField.Reason = newAnnotationFormField.ContainsKey(CustomReasonKey) ? newAnnotationFormField.GetUnicodeBy(CustomReasonKey) : string.Empty;
                        unsignedField.HasAppearance = false;
                        unsignedField.IsInitials = isInitialsArea;
                        unsignedField.Required = isRequired;
                        unsignedField.Format = signatureFormat;
                        unsignedField.Biometric = isBiometric;
                        unsignedField.DeviceSelectionMode = deviceSelectionMode;
                        unsignedField.DefaultDevice = defaultDevice;

                        created = true;
                    }
                }
            }
            catch (Exception e)
            {
                throw new SignatureException("Error creating signature area.", e);
            }

            return created;
        }

        /// <summary>
        /// Returns null when pdfDoc is null. Otherwise returns the new dictionary, registered as an
        /// indirect object and linked from both AcroForm/Fields and the page's Annots. A fieldName
        /// supplied by the caller is used as given, without a duplicate check.
        /// </summary>
        public static PdfTypeDictionary CreateSignatureFormField(PdfDocument pdfDoc, int pageNumber, FS_RECTF rect, string fieldName = "")
        {
            PdfTypeDictionary newSignatureField = null;

            if (pdfDoc != null)
            {
                try
                {
                    PdfTypeDictionary acroForm;
                    PdfTypeArray fields;

                    PdfIndirectList indList = PdfIndirectList.FromPdfDocument(pdfDoc);

                    // A document without an AcroForm gets a new indirect AcroForm dictionary and
                    // an empty indirect Fields array. Since no other fields exist, the default
                    // name can be WGSSsig1 without a scan.
                    if (!pdfDoc.Root.ContainsKey("AcroForm"))
                    {
                        acroForm = PdfTypeDictionary.Create();
                        indList.Add(acroForm);
                        pdfDoc.Root.SetIndirectAt("AcroForm", indList, acroForm);

                        fields = PdfTypeArray.Create();
                        indList.Add(fields);
                        acroForm.SetIndirectAt("Fields", indList, fields);

                        // Every new field created must have a name. If not assigned a name, a default one is generated
                        if (string.IsNullOrEmpty(fieldName))
                        {
                            fieldName = "WGSSsig1";
                        }
                    }
                    else
                    {
                        acroForm = pdfDoc.Root["AcroForm"].As<PdfTypeDictionary>();
                        fields = acroForm["Fields"].As<PdfTypeArray>();

                        // Every new field created must have a name. If not assigned a name, a default one is generated
                        if (string.IsNullOrEmpty(fieldName))
                        {
                            // Collects the existing top-level names and takes the lowest free
                            // WGSSsig<n> starting from 1. With WGSSsig1 and WGSSsig2 present the
                            // result is WGSSsig3; with only WGSSsig2 present it is WGSSsig1.
                            List<string> currentFieldNames = new List<string>();

                            foreach (var item in fields)
                            {
                                PdfTypeDictionary field = item.As<PdfTypeDictionary>();
                                if (field.ContainsKey("T"))
                                {
                                    currentFieldNames.Add(field.GetUnicodeBy("T"));
                                }
                            }

                            int fieldSuffix = 1;
                            fieldName = "WGSSsig" + fieldSuffix;

                            while (currentFieldNames.Contains(fieldName))
                            {
                                fieldName = "WGSSsig" + ++fieldSuffix;
                            }
                        }
                    }

                    // One dictionary serves as both the signature field (FT Sig and T) and its
                    // widget annotation (Type Annot, Subtype Widget, and P pointing at the page),
                    // so it goes into Fields and Annots alike.
                    newSignatureField = PdfTypeDictionary.Create();
                    PdfTypeDictionary page = pdfDoc.Pages[pageNumber].Dictionary;

                    newSignatureField.SetNameAt("Type", "Annot");
                    newSignatureField.SetNameAt("Subtype", "Widget");
                    newSignatureField.SetIntegerAt("F", 132);
                    newSignatureField.SetIndirectAt("P", indList, page);
                    newSignatureField.SetRectAt("Rect", rect);
                    newSignatureField.SetNameAt("FT", "Sig");
                    newSignatureField.SetAt("T", PdfTypeString.Create(fieldName, true));

                    indList.Add(newSignatureField);
                    fields.AddIndirect(indList, newSignatureField);

                    // If the page has no Annots, or its Annots value is not an array, a new
                    // indirect array is created and set in its place.
                    PdfTypeArray annots = page.ContainsKey("Annots") ? page["Annots"].TryAs<PdfTypeArray>() : null;
                    if (annots == null)
                    {
                        annots = PdfTypeArray.Create();
                        indList.Add(annots);
                        page.SetIndirectAt("Annots", indList, annots);
                    }
                    annots?.AddIndirect(indList, newSignatureField);

                    // On some scenarios, SigFlags value is 0 and the new created field needs to be opache in order to receive taps
                    // NOTE: normally, once a signature has been applied the structure of the PDF file should change to reflect the
                    // change (using the incremental saving mode) and avoid any modification. But, at this point, any sign annotation
                    // created after the last signature is retained so it could be changed. The next time the document is saved, the
                    // incremental save mode will ensure that the complete signature with all the annotations is not changed.
                    if (!acroForm.ContainsKey("SigFlags") || acroForm.GetIntegerBy("SigFlags") == 0)
                    {
                        acroForm.SetIntegerAt("SigFlags", 1);
                    }
                }
                catch (Exception e)
                {
                    throw new SignatureException("Error creating new form field.", e);
                }
            }

            return newSignatureField;
        }
    }
}
