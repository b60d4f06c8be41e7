using FLSIGCTLLib;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.Licensing;
using IxnetecSignatureCaptureLibrary;

namespace Ixnetec.SignPro.Services.Signatures
{
    public partial class ComSigSdkSignatureCaptureService : ISignatureCaptureService
    {
        /// <summary>
        /// A single static COM capture object is shared by all instances, so the licence and
        /// configuration set on it persist across calls. Creation is lazy and not synchronised.
        /// </summary>
        private static ISignatureCapture _signatureCapture;

        public SignatureFormat Format { get; set; }
        public int? CaptureExtentX { get; set; }
        public int? CaptureExtentY { get; set; }

        private static ISignatureCapture SignatureCapture
		{
			get
			{
				if (_signatureCapture == null)
				{
					_signatureCapture = new SignatureCaptureClass();
				}

				return _signatureCapture;
			}
		}

        /// <summary>
		/// Sets the license on the current SignatureCaptureClass instance.
		/// </summary>
		/// <param name="licenseService">The license service.</param>
		private static void SetLicense(ILicenseService licenseService)
        {
            // The licence is added only once. After any Add, whatever its result, the status is no
            // longer NoLicense, so later calls with a different licence string are ignored.
            if (SignatureCapture.License.Status == LicenseStatus.LicenseStatus_NoLicense)
            {
                SignatureCapture.License.Add(licenseService.LicenceString);
            }

        }

        /// <summary>
        /// Captures signature
        /// </summary>
        /// <param name="licenseService">The license service.</param>
        /// <param name="signatureDevice">The signature device.</param>
        /// <param name="inkColour">The ink colour.</param>
        /// <param name="inkWidth">The ink width.</param>
        /// <param name="signingName">Name of the signer.</param>
        /// <param name="signingReason">The reason.</param>
        /// <param name="sha512DocumentHash">The base-64 encoded SHA-512 hash of the document.</param>
        /// <param name="documentSize">Size of the document.</param>
        /// <param name="sigText">The signature captured as base-64 text. [OUT]</param>
        /// <returns>CaptureResult.</returns>
        [SuppressMessage("ReSharper", "InvalidXmlDocComment")]
        public SignatureCaptureResult CaptureSignature(ILicenseService licenseService, ISignatureDevice signatureDevice,
            Color inkColour, float inkWidth,
            string signingName, string signingReason, string sha512DocumentHash,
            long documentSize, out string sigText)
        {
            sigText = "";

            // First, we ensure the device is licensed.
            SetLicense(licenseService);

            //ColourConversion needed to set pen colour
            var rgbColourConversion = string.Format(
                "#{0:X2}{1:X2}{2:X2}",
                inkColour.R,
                inkColour.G,
                inkColour.B);

            SignatureCapture.Configuration.SetValue("CaptureWindow.SignatureArea.Ink.Color", rgbColourConversion);

            //STU thickness is in a ratio of 0.8 
            //This calculation gives database Ink width integer the same snug fit as on tablet
            SignatureCapture.Configuration.SetValue("CaptureWindow.SignatureArea.Ink.Width", inkWidth * 0.8f);

            // Extents from earlier calls stay on the shared configuration when later calls leave
            // them unset.
            if (CaptureExtentX.HasValue)
            {
                SignatureCapture.Configuration.SetValue("CaptureWindow.SignatureArea.Width", CaptureExtentX);
            }

            if (CaptureExtentY.HasValue)
            {
                SignatureCapture.Configuration.SetValue("CaptureWindow.SignatureArea.Height", CaptureExtentY);
            }

            Hash iHash = new HashClass();
            // This throws FormatException if the hash is not valid base-64.
            iHash.SetHash(HashType.HashType_SHA512, Convert.FromBase64String(sha512DocumentHash));
            
            // Call the Sign/Capture UI.
            var res = CaptureResult.CaptureResult_OtherError;
            string detailedResult = string.Empty;

            CaptureWindow signCap = SignatureCapture.CreateCaptureWindow(
                signatureDevice, signingName, signingReason, iHash,
                out res, out detailedResult);

            // A null window leaves res as whatever CreateCaptureWindow reported, and sigText stays
            // empty.
            if (signCap != null)
            {
                // wait for the window to close. 
                res = WaitForCaptureWindowClose(signCap).Result;

                if (res == CaptureResult.CaptureResult_Success)
                {
                    // A Format value not listed here returns Success with an empty sigText.
                    switch (Format)
                    {
                        case SignatureFormat.FssB64:
                            var extraData = string.Format("Algorithm:SHA512;Size:{0}", documentSize);
                            const string hashIp = "HashConnection";
                            var sigObj = signCap.GetSignature(SignatureStorageType.SignatureStorageType_ISigObj, EncryptionType.EncryptionType_None) as ISigObj3;
                            sigObj.set_ExtraData(hashIp, extraData);
                            // Line breaks are removed so that the text can be stored as a single
                            // line.
                            sigText = sigObj.SigText.Replace("\r", "").Replace("\n", "");
                            break;
                        case SignatureFormat.IsoXml:
                            sigText = (signCap.GetSignature(SignatureStorageType.SignatureStorageType_ISO_19785_3_2015_XML_FULL, EncryptionType.EncryptionType_None) as string).Replace("\r", "").Replace("\n", "");
                            break;
                        case SignatureFormat.Iso2014:
                            sigText = Convert.ToBase64String(signCap.GetSignature(SignatureStorageType.SignatureStorageType_ISO_19794_7_2014, EncryptionType.EncryptionType_None) as byte[]);
                            break;
                        case SignatureFormat.Iso2021:
                            sigText = Convert.ToBase64String(signCap.GetSignature(SignatureStorageType.SignatureStorageType_ISO_19794_7_2021, EncryptionType.EncryptionType_None) as byte[]);
                            break;
                    }
                }
            }

            return (SignatureCaptureResult)res;
        }

        /// <summary>
        /// Gets the list of available signature devices of a specified type.
        /// </summary>
        /// <param name="licenseService"></param>
        /// <param name="selectionMode">The selection method used to choose the device.</param>
        /// <param name="defaultDevice">The default device identifier.</param>
        /// <param name="preferredDevice">The device that was preferred by the specified
        /// <paramref name="selectionMode"/> and <paramref name="defaultDevice"/>. This may be
        /// the first device in the list if no default device exists, or if no default device
        /// is specified and/or the device list is ordered per <see cref="SignatureDevice"/>'s
        /// implicit <see cref="IComparable{SignatureDevice}"/> implementation. When no devices
        /// exist the value will be null.</param>
        /// <returns>A list of devices.</returns>
        public IList<SignatureDevice> GetDeviceList(ILicenseService licenseService, Models.Enums.SignatureDeviceSelectionMode selectionMode,
            string defaultDevice, out SignatureDevice preferredDevice)
        {
            // First, we ensure the device is licensed.
            SetLicense(licenseService);

            // get list of devices
            var list = SignatureCapture.GetDeviceList();

            var devices = new List<SignatureDevice>(list.Count);

            // Only add devices that have valid license status.
            foreach (ISignatureDevice device in list)
            {
                // Devices whose licence status is a failure (negative) are omitted, which can
                // leave the list empty.
                if (device.LicenseStatus >= LicenseStatus.LicenseStatus_Valid)
                {
                    devices.Add(new SignatureDevice(device));
                }
            }

            // order the devices by pre-defined sequence
            devices.Sort();

            // determine the device to use as default
            preferredDevice = PreselectDevice(devices, selectionMode, defaultDevice);

            return devices;
        }

        private SignatureDevice AutoDeviceSelection(IList<SignatureDevice> deviceList)
        {
            // This relies on the list being non-empty and already sorted; it is reached only
            // through PreselectDevice, which rejects an empty list.
            return deviceList[0];
        }

        private SignatureDevice DefaultDeviceSelection(IList<SignatureDevice> deviceList, string defaultDevice)
        {
            if (!string.IsNullOrWhiteSpace(defaultDevice))
            {
                // first, try and find a unique match
                var selected = deviceList.FirstOrDefault(x => x.Equals(defaultDevice));
                if (selected != null) return selected;

                // next, look for a match on name
                selected = deviceList.FirstOrDefault(x => x.SameOrSimilarName(defaultDevice));
                if (selected != null) return selected;
            }

            // otherwise, automatically find one

            return AutoDeviceSelection(deviceList);
        }

        /// <summary>
        /// Determines the device that should be preselected for use.
        /// </summary>
        /// <param name="deviceList">A list of potential devices.</param>
        /// <param name="selectionMode">The selection method used to choose the device.</param>
        /// <param name="defaultDevice">An optional identifier to use for the device.</param>
        /// <returns>The device that should be selected as default. When no devices exist,
        /// this value will be null.</returns>
        private SignatureDevice PreselectDevice(IList<SignatureDevice> deviceList,
            Models.Enums.SignatureDeviceSelectionMode selectionMode, string defaultDevice)
        {
            if (deviceList == null || deviceList.Count == 0)
                return null;

            switch (selectionMode)
            {
                case Models.Enums.SignatureDeviceSelectionMode.AutoSelection:
                    return AutoDeviceSelection(deviceList);

                case Models.Enums.SignatureDeviceSelectionMode.DefaultSelection:
                case Models.Enums.SignatureDeviceSelectionMode.DeferredSelection:
                    return DefaultDeviceSelection(deviceList, defaultDevice);
            }

            // A selection mode not listed here gives no preselected device.
            return null;
        }
    }
}
