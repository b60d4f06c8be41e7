using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using IxnetecPDFSDK;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Services.Extensions;
using Annotation = IxnetecPDFSDK.Annotation;
using AnnotationType = IxnetecPDFSDK.AnnotationType;
using Signature = IxnetecPDFSDK.Signature;
using Field = Ixnetec.IDML.Field;

namespace Ixnetec.SignPro.Services.Signatures
{
	/// <summary>
	/// Reads signature form fields through two engines: PDFEngine for signed fields with their
	/// validation status, Pdfium's PdfDocument for unsigned fields and their custom signing
	/// options.
	/// </summary>
	public class PdfiumSignatureReader : ISignatureReader<PdfDocument>
	{
		/// <summary>
		/// Custom dictionary key indicating whether the form field must be signed
		/// by the user in order to finalize the form.
		/// </summary>
		private const string CustomRequiredKey = "wgss_Required";

		/// <summary>
		/// Custom dictionary field indicating whether the field is meant for initials.
		/// </summary>
		private const string CustomInitialsKey = "wgss_Initials";

		/// <summary>
		/// Custom dictionary field indicating whether the field can be revised after
		/// the initial signing.
		/// </summary>
		private const string CustomRevisableKey = "wgss_Revisable";

		/// <summary>
		/// Custom dictionary field indicating the name of the signatory (applies for signed documents only).
		/// </summary>
		private const string CustomSignatoryKey = "wgss_SignatoryName";

		/// <summary>
		/// Custom dictionary field indicating the reason for signing (applies for signed documents only).
		/// </summary>
		private const string CustomReasonKey = "wgss_SigningReason";

		/// <summary>
		///  Custom dictionary field indicating the desired signature type.
		/// </summary>
		private const string CustomTypeKey = "wgss_SigningType";

		/// <summary>
		/// Custom dictionary field indicating whether or not the signature should be biometric.
		/// </summary>
		private const string CustomBiometricKey = "wgss_Biometric";

		/// <summary>
		/// Custom dictionary field indicating the device selection mode.
		/// </summary>
		private const string CustomDeviceSelectionModeKey = "wgss_DeviceSelectionMode";

		/// <summary>
		/// Custom dictionary field indicating the default device to use when signing.
		/// </summary>
		private const string CustomDefaultDeviceKey = "wgss_DefaultDevice";

		/// <summary>
		/// Gathers all form-fields that have a digital signature on the document
		/// with full set of properties
		/// </summary>
		/// <param name="pdfEngine">The properly initialized PDF engine.</param>
		/// <param name="documentPassword">A <see cref="SecureString"/> instance, wrapping the document password.
		/// Use <see langword="null"/> if the document has no password.</param>
		public List<SignedFieldModel> GetSignedFields(PDFEngine pdfEngine, SecureString documentPassword)
		{
			var signedFields = new List<SignedFieldModel>();
			var numberOfPages = pdfEngine.getPageCount();

			// Pages run from 1 to the page count here, but the model stores Page as i - 1 so both
			// readers report zero-based page indices.
			for (var i = 1; i <= numberOfPages; ++i)
			{
				// Each page is opened before its annotations are read and closed once they have
				// been read, so only one page is open at a time.
				pdfEngine.openPage(i);

				var annotations = pdfEngine.getAnnotations();
				for (var j = 0; j < annotations.Length; ++j)
				{
					if (annotations[j].getAnnotationType() == AnnotationType.ANNOT_WIDGET)
					{
						var formField = (FormField)annotations[j];
						if (formField.getFormType() == FormType.SIGNATURE)
						{
							var signature = (Signature)formField;
							// Any status other than not-signed counts as signed, including invalid
							// signatures; those are kept with IsValid false.
							if (signature.getSigningStatus() != SigningStatus.SigningStatusNotSigned)
							{
								var sigRect = signature.getRect();
								// The rectangle is built from two corner points, so WPF Rect
								// normalises it whatever the corner order.
								var newRect = new Rect(new Point(sigRect.left, sigRect.top), new Point(sigRect.right, sigRect.bottom));
								var sfm = new SignedFieldModel
								{
									FieldName = signature.getName(),
									Page = i - 1,
									Rect = newRect,
									Name = signature.getSignatory(),
									Reason = signature.getReason(),
									Contact = signature.getContactInfo(),
									Location = signature.getLocation(),
									Time = signature.getSigningDate(),
									Revision = 0,
									IsValid = signature.getSigningStatus() == SigningStatus.SigningStatusOK || 
									          signature.getSigningStatus() == SigningStatus.SigningStatusOKButOutdated,
									DigitalId = signature.getCertificateIssuer(),
									HasUpdates = (signature.getSigningStatus() == SigningStatus.SigningStatusOKButOutdated)
								};

								signedFields.Add(sfm);
							}
						}
					}
				}

				pdfEngine.closePage();
			}

			// Forces a collection once all pages are read, so engine objects from the loop are
			// reclaimed before returning.
			GC.Collect();

			return signedFields;
		}

		/// <summary>
		/// Gathers all unsigned form fields from a given document <see cref="PdfDocument"/>
		/// </summary>
		/// <param name="document">The <see cref="PdfDocument"/> object containing the form fields to retrieve</param>
		/// <returns>A List with <see cref="UnsignedFieldModel"/> containing all form fields from the supplied document.</returns>
		public List<UnsignedFieldModel> GetUnsignedFields(PdfDocument document)
		{
			var unsignedFields = new List<UnsignedFieldModel>();
			// A document without an AcroForm entry has no form fields, so the result is empty; a
			// null document is treated the same way.
			if (document != null && document.Root.ContainsKey("AcroForm"))
			{
				var interactiveForms = document.FormFill.InterForm;
				foreach (PdfPage page in document.Pages)
				{
					var controls = interactiveForms.GetPageControls(page);
					foreach (var control in controls)
					{
						var field = control.Field;
						if (field != null)
						{
							// Only fields with exactly one widget are read; a field shown in
							// several places is skipped entirely.
							if (field.Controls.Count == 1)
							{
								var formDict = field.Dictionary;
								if (formDict.ContainsKey("FT"))
								{
									var formType = formDict.GetStringBy("FT");
									if (formType == "Sig")
									{
										var pageIndex = document.Pages.GetPageIndex(page);

										var sigRect = control.Dictionary.GetRectBy("Rect");
										// A field counts as signed only when its V value is a
										// dictionary that holds Contents; a V without Contents
										// still counts as unsigned.
										var isSigned = formDict.ContainsKey("V") && formDict["V"]
											                               .TryAs<PdfTypeDictionary>()
											                               .ContainsKey("Contents");

										if (!isSigned)
										{
											// Missing custom keys fall back to defaults: Revisable
											// and Biometric default to true, IsInitials to false,
											// and Format and DeviceSelectionMode to null.
											// Enum.Parse throws on a value that is not a member
											// name, so one bad entry aborts the whole read.
											var uFm = new UnsignedFieldModel
											{
												FieldName = formDict.ContainsKey("T") ? formDict.GetUnicodeBy("T") : "",
												Page = pageIndex,
												Rect = sigRect.ToRect(),
												Revisable =
													!formDict.ContainsKey(CustomRevisableKey) ||
													formDict.GetBooleanBy(CustomRevisableKey),
												Name =
													formDict.ContainsKey(CustomSignatoryKey)
														? formDict.GetUnicodeBy(CustomSignatoryKey)
														: string.Empty,
												Reason =
													formDict.ContainsKey(CustomReasonKey)
														? formDict.GetUnicodeBy(CustomReasonKey)
														: string.Empty,
												HasAppearance = formDict.ContainsKey("AP"),
												IsInitials = formDict.ContainsKey(CustomInitialsKey) && formDict.GetBooleanBy(CustomInitialsKey),
												Required = isSignatureFieldRequired(field),
												Format = formDict.ContainsKey(CustomTypeKey) 
													? (Models.Enums.SignatureFormat?)Enum.Parse(typeof(Models.Enums.SignatureFormat), formDict.GetUnicodeBy(CustomTypeKey)) 
													: null,
												Biometric = formDict.ContainsKey(CustomBiometricKey) ? formDict.GetBooleanBy(CustomBiometricKey) : true,
												DeviceSelectionMode = formDict.ContainsKey(CustomDeviceSelectionModeKey) 
													? (SignatureDeviceSelectionMode?)Enum.Parse(typeof(SignatureDeviceSelectionMode), formDict.GetUnicodeBy(CustomDeviceSelectionModeKey)) 
													: null,
												DefaultDevice = formDict.ContainsKey(CustomDefaultDeviceKey) ? formDict.GetUnicodeBy(CustomDefaultDeviceKey) : string.Empty,
											};

											unsignedFields.Add(uFm);
										}
									}
								}
							}
						}
					}
				}
			}

			return unsignedFields;
		}

		/// <summary>
		/// Verifies of a given signature field is required to be signed.
		/// </summary>
		/// <param name="signatureField">The signature field.</param>
		/// <returns>True if the field is a required signature field, false if not.</returns>
		private static bool isSignatureFieldRequired(PdfField signatureField)
		{
			// Check old custom key first.
			bool wgssRequired = signatureField.Dictionary.ContainsKey(CustomRequiredKey) && 
				signatureField.Dictionary.GetBooleanBy(CustomRequiredKey);

			// Check the official key.
			bool fieldFlag = signatureField.Flags.HasFlag(FieldFlags.Required);

			// And also check the field metadata.
			bool isIdmlRequired = false;
			// The field counts as required if any one of three sources says so: the custom key,
			// the standard Required flag, or the required value in the field's metadata stream.
			if (signatureField.Dictionary.ContainsKey("Metadata"))
			{
				var streamMetadata = signatureField.Dictionary["Metadata"] as PdfTypeIndirect;
				if (streamMetadata != null)
				{
					if (streamMetadata.Direct is PdfTypeStream nStream)
					{
						// The metadata stream is decoded as UTF-8 and handed to Field with the
						// string "2".
						isIdmlRequired = new Field(System.Text.Encoding.UTF8.GetString(nStream.DecodedData),"2").required;
					}
				}
			}

			return wgssRequired || fieldFlag || isIdmlRequired;
		}

		/// <summary>
		/// Removes the BOM symbols placed at the beginning of the xml block.
		/// </summary>
		/// <param name="xml">The original XML string containing BOM symbols.</param>
		private static string RemoveBom(string xml)
		{
			// Drops everything before the first '<'; a string that starts with '<' or has none
			// comes back unchanged.
			int index = xml.IndexOf('<');
			if (index > 0)
			{
				xml = xml.Substring(index, xml.Length - index);
			}
			return xml;
		}

		/// <summary>
		/// Splits a signed file using its ByteRange of four numbers: offset1, length1, offset2,
		/// length2. The hex signature is the text between the two signed parts, without its
		/// enclosing angle brackets.
		/// </summary>
		private void RetrieveSignatureBlobs(PdfTypeDictionary dict, byte[] docBytes, out byte[] dataBlob, out byte[] pkcs7Blob)
		{
			if (!dict.ContainsKey("Contents") || !dict.ContainsKey("ByteRange"))
			{
				throw new Exception("Error accessing signature value or byte range.");
			}

			var signatureByteRange = dict["ByteRange"].TryAs<PdfTypeArray>();
			var offset1 = signatureByteRange.GetIntegerAt(0);
			var endOfFirstSegment = signatureByteRange.GetIntegerAt(1);
			var offset2 = signatureByteRange.GetIntegerAt(2);
			var endOfSecondSegment = signatureByteRange.GetIntegerAt(3);

			// For example, with ByteRange [0 100 150 200], the hex text is read from byte 101 and
			// is 150 - 100 - 2 = 48 characters long.
			var hexValueChars = new char[System.Text.Encoding.ASCII.GetCharCount(docBytes, endOfFirstSegment + 1, (offset2 - endOfFirstSegment - 2))];
			System.Text.Encoding.ASCII.GetChars(docBytes, endOfFirstSegment + 1, (offset2 - endOfFirstSegment - 2), hexValueChars, 0);
			var resultString = new string(hexValueChars);
			pkcs7Blob = HexToBytes(resultString);

			// The signed data is both parts joined: length1 plus length2 bytes, 300 in the example
			// above.
			dataBlob = new byte[endOfFirstSegment + endOfSecondSegment];

			Buffer.BlockCopy(docBytes, offset1, dataBlob, 0, endOfFirstSegment);
			Buffer.BlockCopy(docBytes, offset2, dataBlob, endOfFirstSegment, endOfSecondSegment);
		}

		private byte[] HexToBytes(string hexString)
		{
			// An empty or null string returns null rather than an empty array.
			if (string.IsNullOrEmpty(hexString)) { return null; }

			// An odd-length string is padded with a leading zero, so "ABC" becomes 0x0A, 0xBC.
			if (hexString.Length % 2 == 1)
				hexString = "0" + hexString;

			byte[] arr = new byte[hexString.Length >> 1];

			for (int i = 0; i < arr.Length; ++i)
			{
				arr[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
			}

			return arr;
		}
	}
}
