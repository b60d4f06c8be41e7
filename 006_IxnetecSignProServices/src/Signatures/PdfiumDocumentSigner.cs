/*
 * Signs PDF documents with a handwritten signature taken from a capture device and a
 * certificate-based digital signature. Each public signing method does the same steps in order. It
 * loads a repaired copy of the document into a temporary engine and hashes it with SHA-512. It
 * passes that hash and the document length to the capture service, then calls the idle service's
 * ShowImage whatever the outcome. After a successful capture it hands the same engine to
 * AddSignatureToPdf, which fills a SignatureData record and signs. For certificates from the
 * Windows store, signing goes through a callback that reads the _signingCertThumbprint field, so
 * that field must be set before signDocument runs.
 */
using Patagames.Pdf;
using Patagames.Pdf.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixnetec.SignPro.Interop;
using IxnetecSignatureCaptureLibrary;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Services.Encryption;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Properties;
using Ixnetec.SignPro.Services.StuIdle;

namespace Ixnetec.SignPro.Services.Signatures
{
  /// <summary>
  /// Implements IDocumentSigner for PdfDocumentModel. The thumbprint field is instance state
  /// written during one signing call and read by the callback, so concurrent signings on one
  /// instance would share it.
  /// </summary>
  public class PdfiumDocumentSigner : IDocumentSigner<PdfDocumentModel>
  {
    private const string DefaultFontTitle = "Code2000";
    private readonly ILicenseService _licenseService;
    private readonly ISignatureCaptureService _signatureCaptureService;
    private readonly IStuIdleService _stuIdleService;
    /// <summary>
    /// Written in AddSignatureToPdf just before signDocument when the certificate comes from the
    /// Windows store. Read back inside SignWithWindowsStoreCertificate to choose the signing
    /// certificate.
    /// </summary>
    private string _signingCertThumbprint = "";
    /// <summary>
    /// _stuIdleService may be null; it is only called through the null-conditional operator.
    /// GetSignatureDeviceList also guards _signatureCaptureService, but the signing methods call it
    /// directly.
    /// </summary>
    public PdfiumDocumentSigner(ILicenseService licenseService, ISignatureCaptureService signatureCaptureService, IStuIdleService stuIdleService)
    {
      _licenseService = licenseService;
      _signatureCaptureService = signatureCaptureService;
      _stuIdleService = stuIdleService;
    }

    /// <summary>
    /// Returns null when pdfEngine is null. Otherwise it signs through the engine and returns a new
    /// model built from the engine's signed state. page is zero-based and fieldName null means a
    /// new uniquely named field is created.
    /// </summary>
    private PdfDocumentModel AddSignatureToPdf(IxnetecPDFSDK.PDFEngine pdfEngine, 
                                               System.Security.SecureString documentPassword, 
                                               int page, 
                                               Patagames.Pdf.FS_RECTF rect, 
                                               string sigText, 
                                               SignatureAppearanceSettings signatureAppearanceSettings,
                                               SignatureInfoSettings signatureInfo,
                                               CertificateModel documentSigningCertificate,
                                               int certificationLevel,
                                               EncryptionSettings encryptionSettings,
                                               SignatureFormat signatureFormat,
                                               string fieldName = null)
    {
      if (pdfEngine != null)
      {
        var signatureData = new IxnetecPDFSDK.SignatureData();
        // One local timestamp feeds the date shown in the appearance text.
        var signingTime = DateTime.Now;

        // The time is first formatted as a PDF date string and then turned into the readable form
        // used for the Date line below.
        string signingTimeString = PdfDateTimeHelper.DateTimeToPdfString(signingTime);
        string signingTimeHumanReadable = PdfDateTimeHelper.PdfDateTimeStringToHumanReadableString(signingTimeString);

        if (fieldName == null)
        {
          fieldName = pdfEngine.getUniqueFormName("Signature", true);
        }
        signatureData.fieldName = fieldName;

        if (sigText != null)
        {
          // signatureText always receives the unencrypted ink, converted to the capture library's
          // text form for ISO formats. Encryption happens afterwards and changes only sigText, so
          // the visible signature is built from plain data while metaData may hold the encrypted
          // form.
          string signatureFssString = sigText;
          if (signatureFormat == SignatureFormat.Iso2021 ||
              signatureFormat == SignatureFormat.Iso2014 ||
              signatureFormat == SignatureFormat.IsoXml)
          {
            signatureFssString = ISOtoFSS(sigText, signatureFormat);
          }
          signatureData.signatureText = signatureFssString;

          // encryptionSettings is dereferenced here and again in SetDocumentEncryption, so it must
          // not be null.
          if(encryptionSettings.EncryptSignature)
          {
            var encryptionCertificate = encryptionSettings.SignatureEncryptionCertificate;
            sigText = EncryptSignatureData(encryptionCertificate, signatureFormat, sigText);
          }
        }

        string documentPasswordString = Ixnetec.SignPro.Services.Helpers.SecureStringHelper.SecureStringToString(documentPassword);

        SetDocumentEncryption(encryptionSettings, ref signatureData);

        signatureData.signatoryName = signatureInfo.SignatoryName;
        signatureData.signingReason = signatureInfo.SignatoryReason;
        signatureData.contactInfo = signatureInfo.SignatoryContact;
        signatureData.location = signatureInfo.SignatoryLocation;
        // The engine gets a pressure-style width range from one setting, for example InkWidth 2.0
        // gives a minimum of 0.6 and a maximum of 2.0.
        signatureData.minInkWidth = signatureAppearanceSettings.InkWidth * 0.3f;
        signatureData.maxInkWidth = signatureAppearanceSettings.InkWidth;
        // metaData carries the captured text in the caller's format, or its encrypted form when
        // EncryptSignature is set; nothing is stored when capture produced no text.
        if (sigText != null)
        {
          signatureData.metaData = sigText;
        }

        // Levels 1 to 3 select increasingly permissive certification modes. Any other value, such
        // as 0, leaves certificationMode at whatever SignatureData starts with.
        switch (certificationLevel)
        {
          case 1:
            signatureData.certificationMode = IxnetecPDFSDK.CertificationMode.CERTIFY_NO_CHANGES_ALLOWED;
            break;
          case 2:
            signatureData.certificationMode = IxnetecPDFSDK.CertificationMode.CERTIFY_FORM_FILLING_AND_SIGNING_ONLY;
            break;
          case 3:
            signatureData.certificationMode = IxnetecPDFSDK.CertificationMode.CERTIFY_ANNOTATION_AND_FORM_FILLING_AND_SIGNING_ONLY;
            break;
        }
        // ToArgb packs alpha, red, green and blue into one int for the engine.
        signatureData.inkColor = signatureAppearanceSettings.InkColor.ToArgb();
        // The engine's own info text is turned off; when ShowSignatureInfo is set, a custom block
        // is built instead. Each label comes from localized resources and each line appears only
        // if its value is non-empty, for example a name with no reason or location gives just the
        // Name and Date lines.
        signatureData.drawTextInfo = false;
        if (signatureAppearanceSettings.ShowSignatureInfo)
        {
          StringBuilder sb = new StringBuilder();
          if (!string.IsNullOrEmpty(signatureInfo.SignatoryName))
          {
            sb.Append(Resources.Name + ": " + signatureInfo.SignatoryName + "\n");
          }
          if (!string.IsNullOrEmpty(signatureInfo.SignatoryReason))
          {
            sb.Append(Resources.Reason + ": " + signatureInfo.SignatoryReason + "\n");
          }
          if (!string.IsNullOrEmpty(signingTimeHumanReadable))
          {
            sb.Append(Resources.Date + ": " + signingTimeHumanReadable + "\n");
          }
          if (!string.IsNullOrEmpty(signatureInfo.SignatoryLocation))
          {
            sb.Append(Resources.Location + ": " + signatureInfo.SignatoryLocation + "\n");
          }
          signatureData.customInfoText = sb.ToString();
          // Font name and font bytes are set together. If the font file cannot be read,
          // ReadAllBytes throws an IO exception before anything is signed.
          signatureData.fontName = IxnetecPDFSDK.FontName.CODE_2000;
          // The font file is read from a path relative to the application base directory.
          signatureData.fontData = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Fonts\Code2000.TTF"));
        }
        // The engine's page numbers start at 1, so zero-based page 0 opens page 1.
        pdfEngine.openPage(page + 1);
        byte[] pfxCert = null;
        // For store certificates the private key stays in the store: pfxCert stays null and the
        // engine calls back into SignWithWindowsStoreCertificate to produce the signature.
        if (documentSigningCertificate.IsFromWindowsStore)
        {
          signatureData.signExternal = new IxnetecPDFSDK.SignExternal(SignWithWindowsStoreCertificate);
          _signingCertThumbprint = documentSigningCertificate.Thumbprint;
        }
        else
        {
          // Other certificates are exported as PFX, including the private key, protected with the
          // certificate's password; the same password is passed to signDocument so the engine can
          // open it.
          pfxCert = documentSigningCertificate.KeyCertificate.Export(X509ContentType.Pfx, documentSigningCertificate.Password);
        }

        // The field rectangle is passed as left, bottom, right, top in PDF coordinates.
        pdfEngine.signDocument(signatureData,
                               pfxCert,
                               Ixnetec.SignPro.Services.Helpers.SecureStringHelper.SecureStringToString(documentSigningCertificate.Password),
                               rect.left,
                               rect.bottom,
                               rect.right,
                               rect.top);
        // The model is rebuilt from the engine after signing, using the original document
        // password.
        return PdfEngineHelper.CreateDocumentModel(pdfEngine, documentPassword);
      }
      return null;
    }

    /// <summary>
    /// Converts ISO signature data to the capture library's text form. Binary ISO 2014/2021 data
    /// arrives as base64 and is imported as bytes with mode 1; ISO XML is imported as a string with
    /// mode 2. Line breaks are stripped so the result is one line. Any other format returns an
    /// empty string.
    /// </summary>
    private string ISOtoFSS(string signatureIso, SignatureFormat signatureFormat)
    {
      var signatureFssString = "";
      var fltSigObj4 = new FLSIGCTLLib.SigObjClass();
      fltSigObj4.SetProperty("Licence", _licenseService.LicenceString);

      switch(signatureFormat)
      {
        case SignatureFormat.Iso2014:
        case SignatureFormat.Iso2021:
          fltSigObj4.ImportIso(Convert.FromBase64String(signatureIso), 1, null);  
          signatureFssString = fltSigObj4.SigText.Replace("\r", "").Replace("\n", "");
          break;
        case SignatureFormat.IsoXml:
          fltSigObj4.ImportIso(signatureIso, 2, null);
          signatureFssString = fltSigObj4.SigText.Replace("\r", "").Replace("\n", "");
          break;
      }
      return signatureFssString;
    }

    private void CheckSigningCertificate(PdfDocumentModel documentModel, CertificateModel certificate)
    {
      using (new MemoryStream())
      {
      }
    }

    /// <summary>
    /// Callback the PDF engine invokes with a native buffer of the bytes to sign. The bytes are
    /// copied into managed memory and signed as a detached CMS with the store certificate matching
    /// _signingCertThumbprint. The result is returned as lowercase hex, two characters per byte,
    /// for example 0x0A, 0xFF becomes "0aff".
    /// </summary>
    public string SignWithWindowsStoreCertificate(IntPtr dataPtr, Int32 size)
    {
      byte[] dataBytes = new byte[size];
      Marshal.Copy(dataPtr, dataBytes, 0, size);
      byte[] signedData = SignMsg(dataBytes, GetCertificateFromCurrentUserStore(), true);
      StringBuilder stringBuilder = new StringBuilder(signedData.Length * 2);
      // Bytes has to be converted into a string in order to not loose information while marshaling
      foreach (byte b in signedData)
      {
        stringBuilder.AppendFormat("{0:x2}", b);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// With detached true the encoded CMS holds only the signature over msg, not msg itself.
    /// EndCertOnly embeds the signer certificate without its chain. Passing false for silent allows
    /// the platform to show a prompt, such as a PIN request, if the key needs one.
    /// </summary>
    public static byte[] SignMsg(byte[] msg, X509Certificate2 signerCert, bool detached)
    {
      ContentInfo contentInfo = new ContentInfo(msg);
      SignedCms signedCms = new SignedCms(contentInfo, detached);
      CmsSigner cmsSigner = new CmsSigner(signerCert);
      cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
      signedCms.ComputeSignature(cmsSigner, false);

      return signedCms.Encode();
    }

    /// <summary>
    /// Returns the last certificate whose Thumbprint equals the stored thumbprint, or null if none
    /// matches. The comparison is ordinal and case-sensitive.
    /// </summary>
    public X509Certificate2 GetCertificateFromCurrentUserStore()
    {
      X509Certificate2Collection certificates = GetCurrentUserCertificates();
      X509Certificate2 ret = null;

      foreach (var certificate in from cert in certificates.Cast<X509Certificate2>() where cert.Thumbprint.Equals(_signingCertThumbprint) select cert)
      {
        ret = certificate;
      }

      return ret;
    }

    /// <summary>
    /// The single-argument X509Store constructor opens the personal (My) store of the current user.
    /// The store is opened read-only, and the certificate collection remains usable after Close.
    /// </summary>
    private static X509Certificate2Collection GetCurrentUserCertificates()
    {
      X509Store store = new X509Store(StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadOnly);
      X509Certificate2Collection userCertificates = store.Certificates;
      store.Close();

      return userCertificates;
    }

    /// <summary>
    /// Flushes pending form field values into the document and creates a temporary engine for it.
    /// Whatever repairDocument returns is reloaded into that same engine. The SHA-512 hash is
    /// returned as base64; 64 hash bytes give 88 characters. The engine is returned still open, and
    /// the caller signs through it, so capture and signing use the same loaded document.
    /// </summary>
    private IxnetecPDFSDK.PDFEngine ComputeStreamHash(PdfDocumentModel documentModel, out string hash, out long length)
    {
      PdfFieldHelper.EnsureAllFieldsAreSaved(documentModel.Document);
      IxnetecPDFSDK.PDFEngine tmpPdfEngine = PdfEngineHelper.Create(documentModel);
      byte[] documentBytes = tmpPdfEngine.repairDocument();

      if (documentBytes.Length > 0)
      {
        var newDocumentStream = new MemoryStream();
        newDocumentStream.Write(documentBytes, 0, documentBytes.Length);

        // The current document is closed before the repaired bytes are loaded into the same
        // engine.
        tmpPdfEngine.closeDocument();

        tmpPdfEngine.LoadDocument(newDocumentStream, Ixnetec.SignPro.Services.Helpers.SecureStringHelper.SecureStringToString(documentModel.DocumentPassword));

        var newDocument = Patagames.Pdf.Net.PdfDocument.Load(newDocumentStream, new PdfForms(), Ixnetec.SignPro.Services.Helpers.SecureStringHelper.SecureStringToString(documentModel.DocumentPassword), true);
        documentModel = new PdfDocumentModel(newDocument, documentModel.DocumentPassword, tmpPdfEngine.isSigned());
      }

      // When repair returns no bytes, the hash is taken from the document as first loaded.
      IxnetecPDFSDK.DocumentHash documentHash = tmpPdfEngine.getDocumentHash(IxnetecPDFSDK.HashType.SHA512);
      hash = Convert.ToBase64String(documentHash.getData());
      length = documentHash.getDocumentLength();
      return tmpPdfEngine;
    }

    /// <summary>
    /// Encrypts signature data to the given certificate's public key, passed as PEM. CanEncrypt
    /// must report true after the key is set, otherwise it throws. FSS text is assigned and read
    /// back; binary ISO data is imported with mode 1 and exported with mode 3 as base64; ISO XML is
    /// imported with mode 2 and exported with mode 4. Other formats throw. Line breaks are stripped
    /// from every result.
    /// </summary>
    private string EncryptSignatureData(CertificateModel certificate, SignatureFormat signatureFormat, string sigText)
    {
      string signatureFssString;
      var sigObj4 = new FLSIGCTLLib.SigObjClass();
      sigObj4.SetProperty("Licence", _licenseService.LicenceString);
      switch (signatureFormat)
      {
        case SignatureFormat.FssB64:
          sigObj4.SetProperty("EncryptionPublicKey", certificate.RetrievePublicKeyAsPem());
          if ((bool)sigObj4.GetProperty("CanEncrypt"))
          {
            sigObj4.SigText = sigText;
            signatureFssString = sigObj4.SigText.Replace("\r", "").Replace("\n", "");
          }
          else
          {
            throw new SignatureException("Error obtaining Public Key from chosen Certificate");
          }
          break;
        case SignatureFormat.Iso2014:
        case SignatureFormat.Iso2021:
          sigObj4.SetProperty("EncryptionPublicKey", certificate.RetrievePublicKeyAsPem());
          if ((bool)sigObj4.GetProperty("CanEncrypt"))
          {
            sigObj4.ImportIso(Convert.FromBase64String(sigText), 1, null);
            signatureFssString = Convert.ToBase64String(sigObj4.ExportIso(3) as byte[]).Replace("\r", "").Replace("\n", "");
          }
          else
          {
            throw new SignatureException("Error obtaining Public Key from chosen Certificate");
          }
          break;
        case SignatureFormat.IsoXml:
          sigObj4.SetProperty("EncryptionPublicKey", certificate.RetrievePublicKeyAsPem());
          if ((bool)sigObj4.GetProperty("CanEncrypt"))
          {
            sigObj4.ImportIso(sigText, 2, null);
            signatureFssString = sigObj4.ExportIso(4).ToString().Replace("\r", "").Replace("\n", "");
          }
          else
          {
            throw new SignatureException("Error obtaining Public Key from chosen Certificate");
          }
          break;
        default:
          throw new SignatureException("Chosen SignatureFormat does not support encryption");
      }
      return signatureFssString;
    }

    /// <summary>
    /// Gives the field size as seen on a rotated page and a matrix that maps drawing into it. For
    /// 90 and 270 degrees width and height swap, for example a 200 by 50 rect on Rotate90 gives
    /// width 50 and height 200, shifted 200 along x before the rotation. Unrotated pages keep the
    /// identity matrix.
    /// </summary>
    private void DetermineFieldDimensions(SignatureAppearanceSettings signatureAppearanceSettings, FS_RECTF rect, out float fieldWidth, out float fieldHeight, out FS_MATRIX transMatrix)
    {
      fieldWidth = rect.Width;
      fieldHeight = rect.Height;
      transMatrix = new FS_MATRIX(1, 0, 0, 1, 0, 0);

      switch (signatureAppearanceSettings.PageRotation)
      {
        case Patagames.Pdf.Enums.PageRotate.Rotate90:
          fieldWidth = rect.Height;
          fieldHeight = rect.Width;
          transMatrix.Translate(fieldHeight, 0, false);
          transMatrix.Concat(new FS_MATRIX(0, 1, -1, 0, 0, 0), true);
          break;
        case Patagames.Pdf.Enums.PageRotate.Rotate180:
          transMatrix.Translate(fieldWidth, fieldHeight, false);
          transMatrix.Concat(new FS_MATRIX(-1, 0, 0, -1, 0, 0), true);
          break;
        case Patagames.Pdf.Enums.PageRotate.Rotate270:
          fieldWidth = rect.Height;
          fieldHeight = rect.Width;
          transMatrix.Translate(0, fieldWidth, false);
          transMatrix.Concat(new FS_MATRIX(0, -1, 1, 0, 0, 0), true);
          break;
      }
    }

    /// <summary>
    /// Only acts when EncryptDocument is set; otherwise signatureData is left unencrypted. Each
    /// Patagames permission flag present is mapped to the engine's equivalent, and absent flags
    /// grant nothing. For example, PermitPrint and PermitFillForm give only PRINT_ENCRYPTED and
    /// FILL_IN_FORM.
    /// </summary>
    private void SetDocumentEncryption(EncryptionSettings encryptionSettings, ref IxnetecPDFSDK.SignatureData signatureData)
    {
      if (encryptionSettings.EncryptDocument)
      {
        string ownerPassword = Ixnetec.SignPro.Services.Helpers.SecureStringHelper.SecureStringToString(encryptionSettings.DocumentOwnerPassword);
        string userPassword = Ixnetec.SignPro.Services.Helpers.SecureStringHelper.SecureStringToString(encryptionSettings.DocumentUserPassword);
        signatureData.encrypt = true;
        signatureData.ownerPassword = ownerPassword;
        signatureData.userPassword = userPassword;
        IxnetecPDFSDK.Permissions pdfPermissions = new IxnetecPDFSDK.Permissions();
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitPrint))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.PRINT_ENCRYPTED);
        }
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitExtractContent))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.COPY_AND_EXTRACT);
        }
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitModifyDocument))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.MODIFY_CONTENTS);
        }
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitAnnotForm))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.ADD_AND_MODIFY_ANNOTATIONS);
        }
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitFillForm))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.FILL_IN_FORM);
        }
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitExtractAccess))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.EXTRACT_FOR_ACCESSIBILITY);
        }
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitAssembleDocument))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.INSERT_DELETE_AND_ROTATE_PAGES);
        }
        if (encryptionSettings.DocumentPermissions.HasFlag(Patagames.Pdf.Enums.PdfUserAccessPermission.PermitPrintHighQuality))
        {
          pdfPermissions.addPermission(IxnetecPDFSDK.PdfUserAccessPermission.PRINT_DIGITAL_IMAGE);
        }
        signatureData.permissions = pdfPermissions;
      }
    }

    /// <summary>
    /// Signs an existing unsigned field, taking page, rectangle and name from the field model. The
    /// encryption certificate is checked after hashing but before capture, so a missing or weak
    /// certificate throws before the device is used. Capture settings are written onto the shared
    /// capture service just before CaptureSignature. On any result other than Success,
    /// signedDocumentModel is null and the result is returned.
    /// </summary>
    public SignatureCaptureResult SignDocumentWithUnsignedField(PdfDocumentModel documentModel,
                                                                UnsignedFieldModel field,
                                                                SignatureAppearanceSettings signatureAppearanceSettings,
                                                                SignatureInfoSettings signatureInfo,
                                                                CertificateModel certificate,
                                                                int certificationLevel,
                                                                EncryptionSettings encryptionSettings,
                                                                SignatureFormat signatureFormat,
                                                                IxnetecSignatureCaptureLibrary.ISignatureDevice signatureDevice,
                                                                out PdfDocumentModel signedDocumentModel,
                                                                int? captureExtentX = null,
                                                                int? captureExtentY = null)
    {
      CheckSigningCertificate(documentModel, certificate);

      string streamHash;
      long streamLength;
      var tmpPdfEngine = ComputeStreamHash(documentModel, out streamHash, out streamLength);

      // Signature capture
      string signatureText;
      if(encryptionSettings.EncryptSignature)
      {
        var encryptionCertificate = encryptionSettings.SignatureEncryptionCertificate;
        CheckEncryptionCertificate(encryptionCertificate);
      }
      _signatureCaptureService.Format = signatureFormat;
      _signatureCaptureService.CaptureExtentX = captureExtentX;
      _signatureCaptureService.CaptureExtentY = captureExtentY;

      var captureResult = _signatureCaptureService.CaptureSignature(_licenseService, signatureDevice, signatureAppearanceSettings.InkColor, signatureAppearanceSettings.InkWidth, signatureInfo.SignatoryName, signatureInfo.SignatoryReason, streamHash, streamLength, out signatureText);
      _stuIdleService?.ShowImage(_licenseService);

      if (captureResult == SignatureCaptureResult.Success)
      {
        // Passing field.FieldName makes the engine sign that existing field instead of generating
        // a new name.
        signedDocumentModel = AddSignatureToPdf(tmpPdfEngine, documentModel.DocumentPassword, field.Page, field.Rect.ToPdfiumRect(), signatureText, signatureAppearanceSettings, signatureInfo, certificate, certificationLevel, encryptionSettings, signatureFormat, field.FieldName);
        return captureResult;
      }
      else
      {
        signedDocumentModel = null;
        return captureResult;
      }
    }

    /// <summary>
    /// Throws SignatureException when the certificate is null or its RSA public key is under 2048
    /// bits; 1024 is rejected and 2048 accepted. A CryptographicException raised while reading the
    /// key is wrapped with its message. The size exception is not a CryptographicException, so it
    /// passes through unchanged.
    /// </summary>
    private void CheckEncryptionCertificate(CertificateModel signatureEncryptionCertificate)
    {
      if(signatureEncryptionCertificate == null)
      {
        throw new Exceptions.SignatureException(Resources.EncryptionCertificateMissing);
      }

      try
      {
        using (RSA rsaKey = signatureEncryptionCertificate.KeyCertificate.GetRSAPublicKey())
        {
          if (rsaKey.KeySize < 2048)
          {
            throw new Exceptions.SignatureException(Resources.EncryptionCertificateTooSmallError);
          }
        }
      }
      catch(CryptographicException c)
      {
        throw new Exceptions.SignatureException(string.Format(Resources.EncryptionCertificateError, c.Message), c);
      }
    }

    /// <summary>
    /// Same flow as SignDocumentWithUnsignedField, but the caller gives a zero-based page and a
    /// rectangle. No field name is passed, so AddSignatureToPdf creates a uniquely named new field.
    /// </summary>
    public SignatureCaptureResult SignDocumentWithManualSignature(PdfDocumentModel documentModel,
                                                                  int page,
                                                                  FS_RECTF rectangle,
                                                                  SignatureAppearanceSettings signatureAppearanceSettings,
                                                                  SignatureInfoSettings signatureInfo,
                                                                  CertificateModel certificate,
                                                                  int certificationLevel,
                                                                  EncryptionSettings encryptionSettings,
                                                                  SignatureFormat signatureFormat,
                                                                  IxnetecSignatureCaptureLibrary.ISignatureDevice signatureDevice,
                                                                  out PdfDocumentModel signedDocumentModel,
                                                                  int? captureExtentX = null,
                                                                  int? captureExtentY = null)
    {
      CheckSigningCertificate(documentModel, certificate);

      string streamHash;
      long streamLength;
      var tmpPdfEngine = ComputeStreamHash(documentModel, out streamHash, out streamLength);

      if (encryptionSettings.EncryptSignature)
      {
        var encryptionCertificate = encryptionSettings.SignatureEncryptionCertificate;
        CheckEncryptionCertificate(encryptionCertificate);
      }
      // Signature capture
      _signatureCaptureService.Format = signatureFormat;
      _signatureCaptureService.CaptureExtentX = captureExtentX;
      _signatureCaptureService.CaptureExtentY = captureExtentY;
      var captureResult = _signatureCaptureService.CaptureSignature(_licenseService, signatureDevice, signatureAppearanceSettings.InkColor, signatureAppearanceSettings.InkWidth, signatureInfo.SignatoryName, signatureInfo.SignatoryReason, streamHash, streamLength, out var signatureText);
      _stuIdleService?.ShowImage(_licenseService);

      signedDocumentModel = captureResult == SignatureCaptureResult.Success
                              ? AddSignatureToPdf(tmpPdfEngine, documentModel.DocumentPassword, page, rectangle, signatureText, signatureAppearanceSettings, signatureInfo, certificate, certificationLevel, encryptionSettings, signatureFormat)
                              : null;
      return captureResult;
    }

    /// <summary>
    /// preferredDevice is set to null first so it is assigned even when the capture service is
    /// null, in which case the list returned is null as well.
    /// </summary>
    public IList<SignatureDevice> GetSignatureDeviceList(SignatureDeviceSelectionMode selectionMode, string defaultDevice, out SignatureDevice preferredDevice)
    {
      preferredDevice = null;
      return _signatureCaptureService?.GetDeviceList(_licenseService, selectionMode, defaultDevice, out preferredDevice);
    }
  }
}
