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
    }
}
