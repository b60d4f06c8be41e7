using System.Security;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Ixnetec.SignPro.Views.Dialogs;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// What the services ask of the user while they work: a password, or a look at a message.
    /// </summary>
    internal interface IUserPrompt
    {
        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        SecureString AskPassword(string message);

        void ShowMessage(string title, string message);
    }

    /// <summary>
    /// Asks through the program's popup dialogs.
    /// </summary>
    internal sealed class PopupUserPrompt : IUserPrompt
    {
        public SecureString AskPassword(string message)
        {
            return DisplayPopupHelper.DisplayForResult<SecureString>(nameof(PasswordPromptView), new DialogInfo
            {
                Title = string.Empty,
                Message = message
            });
        }

        public void ShowMessage(string title, string message)
        {
            DisplayPopupHelper.Display(ViewNames.MessageDialogView, new MessageDialogInfo
            {
                Title = title,
                Message = message,
                PrimaryButtonText = Resources.OK
            });
        }
    }
}
