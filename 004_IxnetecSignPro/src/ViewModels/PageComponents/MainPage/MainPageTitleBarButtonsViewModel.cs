/*
 * Empty proxy giving the main page's title-bar buttons access to MainPageViewModel.
 */
using Ixnetec.SignPro.ViewModels.Pages;

namespace Ixnetec.SignPro.ViewModels.PageComponents.MainPage
{
    public class MainPageTitleBarButtonsViewModel : ViewModelProxy<MainPageViewModel>
    {
        
    }
}
