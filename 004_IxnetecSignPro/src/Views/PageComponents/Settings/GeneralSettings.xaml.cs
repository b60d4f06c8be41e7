/*
 * Code-behind for a settings user control whose constructor just builds the XAML-declared content.
 */
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.Settings
{
    /// <summary>
    /// Interaction logic for GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : UserControl
    {
        public GeneralSettings()
        {
            InitializeComponent();
        }
    }
}
