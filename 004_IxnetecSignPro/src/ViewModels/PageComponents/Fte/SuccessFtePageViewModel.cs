/*
 * Ends the first-run flow. Its command marks setup as complete in settings, then navigates the
 * main region to MainPage and the page's content region to Library.
 */
using Prism.Commands;
using Prism.Regions;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Properties;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Fte
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class SuccessFtePageViewModel
    {
        private IRegionManager _regionManger;

        public SuccessFtePageViewModel(IRegionManager regionManager)
        {
            // The screen view is recorded when the view model is constructed, not on each
            // navigation.
            AutoMeasurement.Client.TrackScreenView("SuccessFtePageView");
            _regionManger = regionManager;
            NavigateToMainPageCommand = new DelegateCommand(NavigateToMainPage);
        }

        public ICommand NavigateToMainPageCommand { get; set; }

        private void NavigateToMainPage()
        {
            // The completion flag is saved before navigation, so it is persisted even if a later
            // navigation request fails.
            Settings.Default.IsFteCompleted = true;
            Settings.Default.Save();
            // MainPage is requested in MainRegion before Library is requested in
            // MainPageContentRegion.
            _regionManger.RequestNavigate(Regions.MainRegion, "MainPage");
            _regionManger.RequestNavigate(Regions.MainPageContentRegion, "Library");
        }
    }
}
