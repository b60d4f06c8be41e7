/*
 * Button with its own themed default style that never takes keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public class TextCommentAnnotationButton : Button
    {
        public TextCommentAnnotationButton()
        {
            DefaultStyleKey = typeof(TextCommentAnnotationButton);
            Focusable = false;
        }
    }
}
