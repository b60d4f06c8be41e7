/*
 * Limits what can be typed or pasted into the occurrence and dimension text boxes: a keystroke is
 * checked against the box's text with the new input appended, a paste against the pasted text
 * alone, and a paste with no string data is cancelled.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixnetec.SignPro.Views.PageComponents.Settings
{
    /// <summary>
    /// Interaction logic for ManageSignatureSettings.xaml
    /// </summary>
    public partial class ManageSignatureSettings : UserControl
    {
        public ManageSignatureSettings()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Positive integers with no leading zero: "120" passes, but "0" and "012" fail, so a 0
        /// typed into an empty box is refused.
        /// </summary>
        private static readonly Regex _regexOccurence = new Regex("^[1-9]\\d*$"); // only Integer 
        private void TextBoxOccurence_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // Setting Handled keeps the input out of the box; a sender that is not a TextBox lets
            // all input through.
            if (tb != null)
                e.Handled = !IsTextAllowed(tb.Text + e.Text, _regexOccurence);
        }
        
        private static bool IsTextAllowed(string text, Regex regex)
        {
            return regex.IsMatch(text);
        }

        private void TextBoxOccurence_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                String text = (String)e.DataObject.GetData(typeof(string));

                // An empty pasted string also fails the pattern, so such a paste is cancelled.
                if (!IsTextAllowed(text, _regexOccurence)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        /// <summary>
        /// A lone "-" passes so a negative number can be started; "-3." and "2.5" pass, "2.5." and
        /// "." fail.
        /// </summary>
        private static readonly Regex _regexDimensions = new Regex("^-$|^-?\\d+\\.{0,1}\\d*$"); // only Double    
        private void TextBoxDimensions_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (tb != null)
                e.Handled = !IsTextAllowed(tb.Text + e.Text, _regexDimensions);
        }

        private void TextBoxDimensions_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                String text = (String)e.DataObject.GetData(typeof(string));

                if (!IsTextAllowed(text, _regexDimensions)) e.CancelCommand();
            }
            else e.CancelCommand();
        }
    }
}
