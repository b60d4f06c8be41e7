using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Unity;
using Ixnetec.SignPro.Behaviors;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Ixnetec.SignPro.ViewModels.PageComponents.Settings;

namespace Ixnetec.SignPro.ViewModels.Pages
{
    /// <summary>
    /// View model to handle the main settings page.
    /// </summary>
    public class SettingsPageViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// This is the navigation parameter key that other pages use to ask for a specific tab
        /// operation, as the main page does for a license update.
        /// </summary>
        public const string TabOperationKeyName = "tab_operation";

        private DelegateCommand _goBackCommand;
        private IRegionManager _regionManager;
        private TabOperation _currentTabOperation;

        /// <summary>
        /// Gets and sets current tab operation.
        /// </summary>
        public TabOperation CurrentTabOperation
        {
            get => _currentTabOperation;
            set
            {
                _currentTabOperation = value;
                RaisePropertyChanged(nameof(CurrentTabOperation));
            }
        }

        /// <summary>
        /// Gets the command that handles returning to the previous page.
        /// </summary>
        public DelegateCommand GoBackCommand =>
            _goBackCommand ?? (_goBackCommand = new DelegateCommand(GoBack));

        /// <summary>
        /// Gets the view model for the General tab.
        /// </summary>
        public GeneralTabViewModel GeneralTabViewModel { get; }

        /// <summary>
        /// Gets the view model for the Key and Certificates tab.
        /// </summary>
        public KeyCertificateTabViewModel KeyCertificateTabViewModel { get; }

        public DeviceManagerSettingsViewModel DeviceManagerSettingsViewModel { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageViewModel"/> class.
        /// </summary>
        /// <param name="generalTabViewModel">The view model of the General tab.</param>
        /// <param name="keyCertificateTabViewModel">The view model of the Key and Certificates tab.</param>
        /// <param name="regionManager">The region manager instance.</param>
        public SettingsPageViewModel(
            GeneralTabViewModel generalTabViewModel,
            KeyCertificateTabViewModel keyCertificateTabViewModel,
            DeviceManagerSettingsViewModel deviceManagerSettingsViewModel,
            IRegionManager regionManager)
        {
            GeneralTabViewModel = generalTabViewModel;
            KeyCertificateTabViewModel = keyCertificateTabViewModel;
            DeviceManagerSettingsViewModel = deviceManagerSettingsViewModel;
            _regionManager = regionManager;
        }

        /// <inheritdoc/>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <inheritdoc/>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <inheritdoc/>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The title bar region is given this instance, keyed by its type's assembly-qualified
            // name, for the settings buttons.
            Client.TrackScreenView(ViewNames.SettingsPageView);
            var parameters = new NavigationParameters
            {
                { typeof(SettingsPageViewModel).AssemblyQualifiedName, this }
            };

            _regionManager?.RequestNavigate(
                Regions.MainTitleBarRegion,
                ViewNames.SettingsPageTitleBarButtons,
                parameters);

            // The certificate tab is initialized on every visit, before any requested tab
            // operation is applied.
            await KeyCertificateTabViewModel.Initialize();

            // Only the tab_operation parameter is read, and its value must be a TabOperation or
            // the cast throws. If it is absent, the previous CurrentTabOperation is kept.
            foreach (KeyValuePair<string, object> navParam in navigationContext.Parameters)
            {
                if (navParam.Key == TabOperationKeyName)
                {
                    CurrentTabOperation = (TabOperation)navParam.Value;
                }
            }
        }

        private void GoBack()
        {
            _regionManager?.RequestNavigate(Regions.MainRegion, "MainPage");
        }
    }
}
