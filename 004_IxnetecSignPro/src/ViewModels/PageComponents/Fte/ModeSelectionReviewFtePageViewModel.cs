/*
 * Shows the licence mode chosen earlier in the first-run flow. The constructor subscribes to
 * UpdateSelectedModeEvent, which SelectModeFtePageViewModel publishes after switching modes, and
 * each payload is copied into LicenseType for the view. A command passes a resource string to
 * Process.Start.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Properties;
using System.Diagnostics;
using System.Windows.Input;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Fte
{
    public class ModeSelectionReviewFtePageViewModel : BindableBase
    {
        private LicenceStatus _licenseType;

        private readonly IEventAggregator _eventAggregator;

        public ModeSelectionReviewFtePageViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Until the first event arrives, LicenseType holds the default value of LicenceStatus.
            _eventAggregator.GetEvent<UpdateSelectedModeEvent>().Subscribe(RefreshLicenseType);
            GoToLearnLicenseCommand = new DelegateCommand(GoToLearnLicense);
        }

        public ICommand GoToLearnLicenseCommand { get; set; }

        public LicenceStatus LicenseType
        {
            get => _licenseType;

            set
            {
                _licenseType = value;
                RaisePropertyChanged(nameof(LicenseType));
            }
        }

        private void GoToLearnLicense()
        {
            Process.Start(Resources.LearnMoreLicenseModesURL);
        }

        private void RefreshLicenseType(LicenceStatus value)
        {
            LicenseType = value;
        }
    }
}
