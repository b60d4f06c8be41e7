/*
 * Code-behind for a settings user control; the constructor only builds the content its XAML markup
 * declares.
 */
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.Settings
{
    /// <summary>
    /// Interaction logic for CertificateSettings.xaml
    /// </summary>
    public partial class CertificateSettings : UserControl
    {
        public CertificateSettings()
        {
            InitializeComponent();
        }
    }
}
