/*
 * Code-behind whose constructor only loads the control's XAML markup via InitializeComponent.
 */
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.Settings
{
    public partial class DeviceManagerSettings : UserControl
    {
        public DeviceManagerSettings()
        {
            InitializeComponent();
        }
    }
}
