using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.Pages
{
    public partial class MainPage
    {   
        /// <summary>
        /// Implements the default constructor of this class.
        /// </summary>
        public MainPage()
        {
            // Home page with the document library.
            InitializeComponent();
        }
    }
}
