/*
 * Modal prompt that lists the applications holding files and returns the user's choice as a Burn
 * Result through SelectedOption.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace CytaDex.Views
{
    public partial class FilesInUseDialog : Window
    {
        public Result SelectedOption { get; private set; }

        public FilesInUseDialog(Window wnd, List<string> fileList)
        {
            this.InitializeComponent();

            // Build the List from app. list
            foreach (string app in fileList)
            {
                // Each name ends with a newline, so the text ends with one trailing line break.
                this.AppList.Text += app + '\n';
            }

            // Cancel is the default, so closing the window without pressing a button reports
            // Cancel.
            this.SelectedOption = Result.Cancel;

            this.Owner = wnd;
        }


        private void OnRetry(object sender, RoutedEventArgs e)
        {
            this.SelectedOption = Result.Retry;
            // Setting DialogResult closes a dialog shown with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

        private void OnIgnore(object sender, RoutedEventArgs e)
        {
            this.SelectedOption = Result.Ignore;
            this.DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.SelectedOption = Result.Cancel;
            this.DialogResult = true;
        }
    }
}
