using System;
using System.Windows;
using Ixnetec.SignPro.Controls;
using Ixnetec.SignPro.ViewModels.PageComponents.Fte;

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
    /// <summary>
    /// Interaction logic for CreateCertificateFtePage.xaml
    /// </summary>
    public partial class CreateCertificateFtePage : FteBasePage
    {
        public CreateCertificateFtePage()
        {
            InitializeComponent();
            // While the certificate is made the page waits; once it is done, the fade to the done
            // mark leads on to the next page.
            if (DataContext is CreateCertificateFtePageViewModel viewModel)
            {
                viewModel.CreateCertificateStarted += (sender, e) => VisualStateManager.GoToElementState(MainGrid, "WaitingVisualState", true);
                viewModel.CreateCertificateFinish += (sender, e) => VisualStateManager.GoToElementState(MainGrid, "DoneVisualState", true);
            }
        }

        /// <summary>
        /// Raised when the Waiting-to-Done fade ends, so navigation waits until the done mark
        /// shows.
        /// </summary>
        private void OnStoryboardCompleted(object sender, EventArgs e)
        {
            OnNavigationRequest();
        }
    }
}
