/*
 * Code-behind for a WPF UserControl whose constructor only builds the layout declared in its XAML.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;


namespace Ixnetec.SignPro.Views.Dialogs
{
    public partial class SignatureCaptureInfoView : UserControl
    {
        public SignatureCaptureInfoView()
        {
            // Without this call the control's XAML content is never created, so it shows nothing.
            InitializeComponent();
        }

    }
}
