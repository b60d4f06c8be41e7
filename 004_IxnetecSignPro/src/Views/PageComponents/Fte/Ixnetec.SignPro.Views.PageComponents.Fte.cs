using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using Ixnetec.SignPro.ViewModels.PageComponents.Fte;

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
    /// <summary>
    /// Interaction logic for SelectLibraryFtePage.xaml
    /// </summary>
    public partial class SelectLibraryFtePage : FteBasePage
    {
        public SelectLibraryFtePage()
        {
            InitializeComponent();
        }

        private void OnNextButtonClick(Object sender, RoutedEventArgs e)
        {
            // This moves on without looking at BrowseLocationRadioButton.
            OnNavigationRequest();
        }
    }
}

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
    /// <summary>
    /// Interaction logic for SelectModeFtePage.xaml
    /// </summary>
    public partial class SelectModeFtePage : FteBasePage
    {
        public SelectModeFtePage()
        {
            InitializeComponent();
            // The view model is wired inside InitializeComponent; a chosen mode moves the wizard on.
            if (DataContext is SelectModeFtePageViewModel viewModel)
            {
                viewModel.ModeSelectionFinished += (sender, e) => NavigateToNextPage();
            }
        }

        /// <summary>
        /// The markup wires no click handler for the choice buttons, so other code calls this to
        /// advance.
        /// </summary>
        public void NavigateToNextPage()
        {
            OnNavigationRequest();
        }
    }
}

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
    /// <summary>
    /// Interaction logic for SuccessFtePage.xaml
    /// </summary>
    public partial class SuccessFtePage : FteBasePage
    {
        public SuccessFtePage()
        {
            InitializeComponent();
        }
    }
}

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
    /// <summary>
    /// Interaction logic for WelcomeFtePage.xaml
    /// </summary>
    public partial class WelcomeFtePage : FteBasePage
    {
        public WelcomeFtePage()
        {
            InitializeComponent();
        }

        private void OnStartButtonClick(Object sender, RoutedEventArgs e)
        {
            // The Start button is this page's only way forward.
            OnNavigationRequest();
        }
    }
}
