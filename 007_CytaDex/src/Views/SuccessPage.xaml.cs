/*
 * Sets the success message by passing ProductNameInserter a resource key: "StrUninstalled" for an
 * uninstall, otherwise "StrSuccessDetail".
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace CytaDex.Views
{
    /// <summary>
    /// Interaction logic for SuccessPage.xaml
    /// </summary>
    public partial class SuccessPage : RootPage
    {

        public SuccessPage(InstallView view, LaunchAction launchAction) : base(view)
        {
            InitializeComponent();

            // Set the text.
            var conv = new ProductNameInserter();
            this.txtMessage.Text = conv.Convert(null, null, launchAction==LaunchAction.Uninstall?"StrUninstalled":"StrSuccessDetail", null).ToString();
        }
    }
}
