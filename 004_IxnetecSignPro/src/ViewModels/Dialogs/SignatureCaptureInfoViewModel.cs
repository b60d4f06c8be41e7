/*
 * Drives a dialog that collects a signatory name, a reason and, optionally, a signature device.
 * OnNavigatedTo reads SignatureCaptureParams from the navigation parameters, chooses which inputs
 * are shown or locked, and fills the device list. The OK command's enabled state follows
 * ValuesValid and is refreshed when device selection or the preferred device changes. Ok publishes
 * the collected values as a SignatureCaptureInfoModel on DialogResultAvailableEvent.
 */
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    internal class SignatureCaptureInfoViewModel : SignatoryInfoViewModel
    {
        private bool _showNameAndReason = true;

        private IList<SignatureDevice> _deviceList;
        private SignatureDevice _preferredDevice;
        private bool _showDeviceSelection;

        public bool ShowDeviceSelection
        {
            get { return _showDeviceSelection; }
            set { _showDeviceSelection = value; RaisePropertyChanged(nameof(ShowDeviceSelection)); OkCommand.RaiseCanExecuteChanged(); }
        }

        public bool ShowNameAndReason
        {
            get { return _showNameAndReason; }
            set { _showNameAndReason = value; RaisePropertyChanged(nameof(ShowNameAndReason)); }
        }

        public IList<SignatureDevice> DeviceList
        {
            get => _deviceList;
            set { _deviceList = value; RaisePropertyChanged(nameof(DeviceList)); }
        }

        public SignatureDevice PreferredDevice
        {
            get => _preferredDevice;
            set { _preferredDevice = value; RaisePropertyChanged(nameof(PreferredDevice)); OkCommand.RaiseCanExecuteChanged(); }
        }

        public SignatureCaptureInfoViewModel(IEventAggregator aggregator) : base(aggregator)
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The parameter is keyed by the assembly-qualified type name; if it is absent or of
            // another type, only the base navigation runs and all fields keep their previous
            // values.
            if (navigationContext.Parameters[typeof(SignatureCaptureParams).AssemblyQualifiedName] is SignatureCaptureParams info)
            {
                ShowNameAndReason = true;
                IsNameEnabled = true;
                IsReasonEnabled = true;
                if (info.SelectionMode == SignatureDeviceSelectionMode.None)
                {
                    // Setting the field directly raises no PropertyChanged or CanExecuteChanged,
                    // and the early return also skips the name and reason locking below, so both
                    // stay shown and editable.
                    _showDeviceSelection = false;
                    return;
                }
                else
                {
                    DeviceList = info.DeviceList;
                    PreferredDevice = info.PreferredDevice;
                    if (info.SelectionMode == SignatureDeviceSelectionMode.User)
                    {
                        // In User mode the picker appears only when no preferred device was
                        // supplied; for example, a null PreferredDevice gives true, so OK stays
                        // disabled until a device is chosen.
                        ShowDeviceSelection = (PreferredDevice == null);
                    }
                    else
                    {
                        ShowDeviceSelection = true;
                    }
                }

                // When both values are supplied, the whole name-and-reason block is hidden; a
                // value supplied on its own only locks that one field.
                if (!string.IsNullOrWhiteSpace(info.SignatoryName) && !string.IsNullOrWhiteSpace(info.SignatoryReason))
                {
                    ShowNameAndReason = false;
                }

                if (!string.IsNullOrWhiteSpace(info.SignatoryName))
                {
                    IsNameEnabled = false;
                }

                if (!string.IsNullOrWhiteSpace(info.SignatoryReason))
                {
                    IsReasonEnabled = false;
                }
            }
        }

        protected override bool CanExecuteOk()
        {
            return ValuesValid();
        }

        protected override void Ok()
        {
            // Device is PreferredDevice even when the picker is hidden; in None mode it is not set
            // from the parameters.
            var signature = new SignatureCaptureInfoModel() { SignatoryName = Name, SignatoryReason = Reason, Device = PreferredDevice };
            _aggregator.GetEvent<DialogResultAvailableEvent>().Publish(signature);
        }

        private bool ValuesValid()
        {
            // OK needs a non-blank name, a non-blank reason and, when device selection is shown, a chosen device.
            return !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Reason) && (PreferredDevice != null || !ShowDeviceSelection);
        }
    }
}
