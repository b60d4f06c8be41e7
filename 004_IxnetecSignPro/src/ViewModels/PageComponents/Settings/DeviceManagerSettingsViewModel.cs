/*
 * Backs the device manager settings page. It loads the signature-device list from the capture
 * service, puts a "none" entry first, and picks the preferred device from the saved DefaultDevice
 * setting or from the device the service resolves. The selection mode and the preferred device are
 * written to application settings and saved as soon as they change. IsDeviceSelectionAutomatic
 * drives DeviceSelectionMode, so the two stay in step. The constructor reads settings before
 * calling RefreshDeviceList, because the list query uses the current selection mode and default
 * device.
 */
using Prism.Mvvm;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using System.Collections.Generic;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.Extensions;
using System.Linq;
using Ixnetec.SignPro.Services.Licensing;
using System;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class DeviceManagerSettingsViewModel : BindableBase
    {
        #region Fields
        private ILicenseService _licenseService;

        private SignatureDeviceSelectionMode _deviceSelectionMode;
        private bool _isSelectionAutomatic;

        private IList<SignatureDevice> _deviceList;
        private SignatureDevice _preferredDevice;
        #endregion

        #region Properties
        /// <summary>
        /// Only a real change is persisted: SetProperty returns false for an unchanged value, so no
        /// save happens.
        /// </summary>
        public SignatureDeviceSelectionMode DeviceSelectionMode
        {
            get { return _deviceSelectionMode; }
            set
            {
                if (SetProperty(ref _deviceSelectionMode, value))
                {
                    Settings.Default.DeviceSelectionMode = value;
                    Settings.Default.Save();
                }
            }
        }

        public bool IsDeviceSelectionAutomatic
        {
            get { return _isSelectionAutomatic; }
            set
            {
                if (SetProperty(ref _isSelectionAutomatic, value))
                {
                    // A value of true maps to Auto and false maps to Preferred. Going through the
                    // DeviceSelectionMode setter also raises its notification and saves the mode.
                    DeviceSelectionMode = value == true ? SignatureDeviceSelectionMode.Auto : SignatureDeviceSelectionMode.Preferred;
                    Settings.Default.DeviceSelectionMode = _deviceSelectionMode;
                    Settings.Default.Save();
                }
            }
        }

        public IList<SignatureDevice> DeviceList
        {
            get { return _deviceList; }
            set { SetProperty(ref _deviceList, value); }
        }

        public SignatureDevice PreferredDevice
        {
            get { return _preferredDevice; }
            set
            {
                // A null selection, e.g. when no listed device matches the saved name, updates the
                // field but writes nothing to settings.
                if (SetProperty(ref _preferredDevice, value) && _preferredDevice != null)
                {
                    // Choosing the "none" entry clears the saved default device.
                    if (_preferredDevice.Type == IxnetecSignatureCaptureLibrary.DeviceType.DeviceType_None)
                    {
                        Settings.Default.DefaultDevice = null;
                    }
                    else
                    {
                        // The device is stored as its name alone, or as "name;serial" when it has
                        // a serial number. For example, name A with serial 123 becomes "A;123".
                        var defaultDevice = string.IsNullOrWhiteSpace(_preferredDevice.SerialNumber)
                            ? _preferredDevice.Name
                            : _preferredDevice.Name + ";" + _preferredDevice.SerialNumber;

                        Settings.Default.DefaultDevice = defaultDevice;
                    }
                    Settings.Default.Save();
                }
            }
        }
        #endregion

        #region Constructors
        public DeviceManagerSettingsViewModel(ILicenseService licenseService)
        {
            try
            {
                _licenseService = licenseService;
                // The fields are set directly rather than through the setters, so loading does not
                // write the same values back to settings.
                _deviceSelectionMode = Settings.Default.DeviceSelectionMode;
                _isSelectionAutomatic = (Settings.Default.DeviceSelectionMode == SignatureDeviceSelectionMode.Auto);
                RefreshDeviceList();
            }
            catch (Exception)
            {
                
            }
        }
        #endregion

        #region Methods

        public void RefreshDeviceList()
        {
            var signatureCaptureService = new ComSigSdkSignatureCaptureService();
            SignatureDevice actualDevice;
            // actualDevice receives the device the service resolves for the current mode and
            // default. It is used only when no default device is saved.
            var deviceList = signatureCaptureService.GetDeviceList(_licenseService, _deviceSelectionMode, Settings.Default.DefaultDevice, out actualDevice);

            // add a NONE device to the beginning of the list
            deviceList.Insert(0, new SignatureDevice(null));
            // The "none" entry is added after the service returns, so it is always at index 0 of
            // the bound list.
            DeviceList = deviceList;

            if (!string.IsNullOrWhiteSpace(Settings.Default.DefaultDevice))
            {
                // The saved string is matched with SameOrSimilarName. When nothing matches,
                // PreferredDevice becomes null and the saved setting is left as it is.
                PreferredDevice = deviceList.FirstOrDefault(x => x.SameOrSimilarName(Settings.Default.DefaultDevice));
            }
            else
            {
                PreferredDevice = actualDevice;
            }
        }
        #endregion
    }
}
