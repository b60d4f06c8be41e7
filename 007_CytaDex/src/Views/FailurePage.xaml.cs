/*
 * Shows the failure page's message as either a cancellation text or a failure text. In the failure
 * text, the "[LogFile]" placeholder becomes a clickable link to the bundle log path, which is read
 * from the engine's "WixBundleLog" variable. Clicking the link opens that path with the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using CytaDex.Properties;

namespace CytaDex.Views
{
    /// <summary>
    /// Interaction logic for FailurePage.xaml
    /// </summary>
    public partial class FailurePage : RootPage
    {
        public FailurePage(InstallView view) : base(view)
        {
            InitializeComponent();

            // Cancellation counts either from the view model's Canceled flag or from this one
            // FinalResult code, and either way the plain cancel text is shown instead of the log
            // link.
            if (ViewModel.Canceled || ViewModel.Model.FinalResult == -2147023294)
            {
                setCancelledMsg();
            }
            else
            {
                setFailureMsg();
            }
        }

        private void setCancelledMsg()
        {
            FailureMsg.Text = CytaDex.Properties.Resources.StrCancelled;
        }

        private void setFailureMsg()
        {
            // Find the start of the LogFile link...
            string msg = CytaDex.Properties.Resources.StrFailureDetail;
            // For a message such as "See [LogFile] for details", pre becomes "See ", the link
            // shows the StrLogFile text, and post becomes " for details".
            int pos = msg.IndexOf("[LogFile]");

            // Split the message
            string pre = msg.Substring(0, pos);
            Run run1 = new Run(pre);
            Run link = new Run(CytaDex.Properties.Resources.StrLogFile);
            // Skips the placeholder itself so that its characters do not appear in the trailing
            // run.
            string post = msg.Substring((pos + "[LogFile]".Length));
            Run run2 = new Run(post);

            // Watch for the user clicking on the Log file hyper-link.
            Hyperlink hlink = new Hyperlink(link){
                NavigateUri = new Uri(string.Format("{0}",ViewModel.Model.Engine.StringVariables["WixBundleLog"]))
            };
            // The Hyperlink is hosted in a TextBlock, so a handler is needed for a click to open
            // anything.
            hlink.RequestNavigate += hyperlink_RequestNavigate;

            // Clear the prompt text and add the inline items we just created
            FailureMsg.Inlines.Clear();
            // Clearing first removes the text set from XAML, so the three inlines replace it
            // instead of being appended after it.
            FailureMsg.Inlines.Add(run1);

            FailureMsg.Inlines.Add( hlink );
            FailureMsg.Inlines.Add(run2);
        }

        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starting a process with the URI lets the shell open the log with its default
            // handler, and setting Handled stops any further navigation handling.
            Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
