/*
 * Code-behind whose constructor only loads the partial class's XAML-declared content.
 */
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.Settings
{
    public partial class SettingsPageTitleBarButtons
    {
        public SettingsPageTitleBarButtons()
        {
          InitializeComponent();
        }
    }
}
