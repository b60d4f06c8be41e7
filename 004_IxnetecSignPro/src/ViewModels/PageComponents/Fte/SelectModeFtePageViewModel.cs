/*
 * Applies the licence mode chosen on the first-run mode page. SelectMode switches the licence
 * service to lite or evaluation mode, clears the stored activation token and licence code, saves
 * the resulting status, broadcasts it on UpdateSelectedModeEvent, and finally raises
 * ModeSelectionFinished so the host can move on.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Properties;
using System;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Fte
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class SelectModeFtePageViewModel : BindableBase
    {
        private readonly ILicenseService _licenseService;

        private readonly IEventAggregator _eventAggregator;
        
        public SelectModeFtePageViewModel(ILicenseService licenseService, IEventAggregator eventAggregator)
        {
            _licenseService = licenseService;
            _eventAggregator = eventAggregator;
            SelectApplicationModeCommand = new DelegateCommand<object>(SelectMode);
        }

        public event EventHandler ModeSelectionFinished;

        public DelegateCommand<object> SelectApplicationModeCommand { get; set; }

        private void SelectMode(object mode)
        {
            // The command parameter is compared as text, so both the int 0 and the string "0"
            // select lite mode.
            var selectedMode = mode.ToString();
            switch (selectedMode)
            {
                // Any value other than "0" or "1" leaves the service's mode alone, yet the
                // settings below are still cleared and saved.
                case "0":
                    _licenseService.ToLiteMode();
                    break;
                case "1":
                    _licenseService.ToEvaluationMode();
                    break;
            }

            Settings.Default.ActivationToken = "";
            // These two settings are set through the string indexer, so the keys must match the
            // setting names exactly.
            Settings.Default["LicenceCode"] = "";
            Settings.Default["LicenceStatus"] = _licenseService.LicenceStatus;
            Settings.Default.Save();
            // The status is read after the switch, so subscribers such as
            // ModeSelectionReviewFtePageViewModel receive the new mode.
            _eventAggregator.GetEvent<UpdateSelectedModeEvent>().Publish(_licenseService.LicenceStatus);
            // The event is raised with null event args, so handlers must not rely on the second
            // argument.
            ModeSelectionFinished?.Invoke(this, null);
        }
    }
}
