/*
 * A modal dialog with two modes fixed when it is built: it either checks the admin password or
 * changes it after the new one has been typed twice. OK sets DialogResult to true only on success.
 * Each failure leaves the window open and shows an error box owned by it, so the user can try
 * again.
 */
using System.Windows;

namespace ProfileManager
{
    /// <summary>
    /// Asks for the admin password (true when it is right), or with changePassword asks for the
    /// current and a new one and sets it (true when it was set).
    /// </summary>
    public partial class PasswordWindow : Window
    {
        private readonly bool changePassword;

        public PasswordWindow() : this(false)
        {
        }

        public PasswordWindow(bool changePassword)
        {
            InitializeComponent();
            this.changePassword = changePassword;
            // In change mode, the first box is relabelled to take the old password, and the panel
            // with the new and confirmation boxes is shown.
            if (changePassword)
            {
                PasswordLabel.Content = App._resources["OldPasswordLabel"];
                NewPasswordPanel.Visibility = Visibility.Visible;
            }
            PasswordBox.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string message;
            if (!changePassword)
            {
                if (NovaUtil.CheckPassword(PasswordBox.Password))
                {
                    DialogResult = true;
                    return;
                }
                message = "WrongPasswordMessage";
            }
            else if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                // The two new entries are compared before the old password is checked, so a
                // mismatch never reaches SetAdminPassword.
                message = "PasswordMismatchMessage";
            }
            else if (NovaUtil.SetAdminPassword(PasswordBox.Password, NewPasswordBox.Password))
            {
                DialogResult = true;
                return;
            }
            else
            {
                // A false from SetAdminPassword is reported as a wrong password.
                message = "WrongPasswordMessage";
            }
            MessageBoxWindow box = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK)
            {
                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                MessageText = App._resources[message].ToString(),
                Owner = this
            };
            box.ShowDialog();
        }
    }
}
