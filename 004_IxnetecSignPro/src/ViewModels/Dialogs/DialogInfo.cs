/*
 * Carries a dialog's title and message text as two settable strings.
 */
namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class DialogInfo
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
