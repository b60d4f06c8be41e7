using System;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.Pages
{
    /// <summary>
    /// Interaction logic for FtePage.xaml
    /// </summary>
    public partial class FtePage 
    {
        /// <summary>
        /// First-run guide page.
        /// </summary>
        public FtePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each step asks for the next one when it is done.
        /// </summary>
        private void OnNavigationRequest(object sender, EventArgs e)
        {
            FlipView.NextPage();
        }
    }
}
