using System;
using Ixnetec.SignPro.Controls;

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
