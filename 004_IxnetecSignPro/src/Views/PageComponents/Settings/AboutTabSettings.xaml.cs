/*
 * Code-behind for a settings user control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.Settings
{
    /// <summary>
    /// Interaction logic for AboutTabSettings.xaml
    /// </summary>
    public partial class AboutTabSettings : UserControl
    {
        public AboutTabSettings()
        {
            InitializeComponent();
        }
    }
}
