/*
 * Button that only switches to its own themed default style and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.AuthoringMode
{
    public class SignatureAreaButton : Button
    {
        public SignatureAreaButton()
        {
            DefaultStyleKey = typeof(SignatureAreaButton);
        }
    }
}
