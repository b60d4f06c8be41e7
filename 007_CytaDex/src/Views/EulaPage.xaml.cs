/*
 * License page that shows the RTF license text and opens clicked links through Process.Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Navigation;
using CytaDex.Properties;


namespace CytaDex.Views
{
    public partial class EulaPage : RootPage
    {
		public EulaPage(InstallView view)
			: base(view)
		{
			this.InitializeComponent();
        }


		private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The resource string is encoded with the system default code page before the RTF
            // parser reads it.
            using (MemoryStream memoryStream = new(Encoding.Default.GetBytes(Properties.Resources.LicenseRTF)))
                this.txtEULA.Selection.Load(memoryStream, DataFormats.Rtf);

            // Puts the caret at the start and scrolls to the top after loading.
            this.txtEULA.Selection.Select(this.txtEULA.Document.ContentStart, this.txtEULA.Document.ContentStart);
            this.txtEULA.ScrollToHome();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
            // Marking the event handled stops the page from navigating to the link itself.
            e.Handled = true;
        }
    }
}
