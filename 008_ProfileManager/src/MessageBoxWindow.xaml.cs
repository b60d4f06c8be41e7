/*
 * A dialog whose buttons depend on BoxType: OK shows only the OK button, and YesNo shows only Yes
 * and No. Yes and No set DialogResult, which closes the window and makes ShowDialog return true or
 * false. OK only closes the window, so ShowDialog then gives false.
 */
using System.Windows;

namespace ProfileManager
{
    /// <summary>
    /// The program's message box: a caption, a text and OK, or Yes and No (ShowDialog gives true for Yes).
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public enum MessageType
        {
            Information,
            Question,
            Error
        }

        public enum BoxType
        {
            OK,
            YesNo
        }

        public MessageBoxWindow(MessageType messageType, BoxType boxType)
        {
            InitializeComponent();
            Type = messageType;
            OkButton.Visibility = boxType == BoxType.OK ? Visibility.Visible : Visibility.Collapsed;
            // Collapsed buttons are also taken out of the layout, so the visible ones don't leave
            // gaps.
            YesButton.Visibility = NoButton.Visibility = boxType == BoxType.YesNo ? Visibility.Visible : Visibility.Collapsed;
        }

        public MessageType Type { get; private set; }

        public string MessageCaption
        {
            // The caption is kept nowhere but the window's title.
            get { return Title; }
            set { Title = value; }
        }

        public string MessageText
        {
            get { return MessageTextBlock.Text; }
            set { MessageTextBlock.Text = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
