/*
 * Carries a message dialog's inherited title and message plus captions for up to three buttons,
 * which MessageDialogViewModel copies when it is shown.
 */
using Prism.Commands;
using Prism.Mvvm;
using Ixnetec.SignPro.Framework.PubSubEvents;


namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class MessageDialogInfo : DialogInfo
    {
        public string PrimaryButtonText { get; set; }
        public string SecondButtonText { get; set; }
        public string ThirdButtonText { get; set; }
    }
}
