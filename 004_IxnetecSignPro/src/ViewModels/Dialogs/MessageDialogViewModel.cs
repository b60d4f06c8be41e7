/*
 * Backs a message dialog with up to three buttons. Navigation copies the title, message and button
 * captions from a MessageDialogInfo parameter. The primary button publishes true, the second false
 * and the third null as the dialog result, so the waiting caller reads the choice from that value.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Services;
using static Ixnetec.SignPro.Services.AutoMeasurement.Client;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class MessageDialogViewModel : BindableBase, INavigationAware
    {
        #region Private members
        private string _title;
        private string _message;
        private string _primaryButtonText;
        private string _secondButtonText;
        private string _thirdButtonText;
        private DelegateCommand _primaryButtonCommand;
        private DelegateCommand _secondButtonCommand;
        private DelegateCommand _thirdButtonCommand;
        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region Public members
        public string Title { get => _title; private set => SetProperty(ref _title, value); }
        public string Message { get => _message; private set => SetProperty(ref _message, value); }
        public string PrimaryButtonText { get => _primaryButtonText; private set => SetProperty(ref _primaryButtonText, value); }
        public string SecondButtonText { get => _secondButtonText; private set => SetProperty(ref _secondButtonText, value); }
        public string ThirdButtonText { get => _thirdButtonText; private set => SetProperty(ref _thirdButtonText, value); }
        /// <summary>
        /// Each command is created on first read and cached in its field, so the view always binds
        /// to the same instance.
        /// </summary>
        public DelegateCommand PrimaryButtonCommand => _primaryButtonCommand ?? (_primaryButtonCommand = new DelegateCommand(PrimaryButtonChosen));
        public DelegateCommand SecondButtonCommand => _secondButtonCommand ?? (_secondButtonCommand = new DelegateCommand(SecondButtonChosen));
        public DelegateCommand ThirdButtonCommand => _thirdButtonCommand ?? (_thirdButtonCommand = new DelegateCommand(ThirdButtonChosen));
        #endregion

        #region ctor's
        public MessageDialogViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }
        #endregion

        #region Commands Delegates
        private void PrimaryButtonChosen()
        {
            // The null-conditional call makes a button press do nothing when no aggregator was
            // injected.
            _eventAggregator?.GetEvent<DialogResultAvailableEvent>().Publish(true);
        }
        private void SecondButtonChosen()
        {
            _eventAggregator?.GetEvent<DialogResultAvailableEvent>().Publish(false);
        }
        private void ThirdButtonChosen()
        {
            _eventAggregator?.GetEvent<DialogResultAvailableEvent>().Publish(null);
        }
        #endregion


        #region INavigationAware implementation

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter is looked up by the type's assembly-qualified name; a missing or
            // differently typed value leaves the previous texts in place.
            var messageDialogInfo = navigationContext.Parameters[typeof(MessageDialogInfo).AssemblyQualifiedName] as MessageDialogInfo;
            if (messageDialogInfo != null)
            {
                Title = messageDialogInfo.Title;
                Message = messageDialogInfo.Message;
                PrimaryButtonText = messageDialogInfo.PrimaryButtonText;
                SecondButtonText = messageDialogInfo.SecondButtonText;
                ThirdButtonText = messageDialogInfo.ThirdButtonText;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses an existing instance only when this returns true, so a navigation
            // without a MessageDialogInfo parameter gets a new view model instead.
            return navigationContext.Parameters[typeof(MessageDialogInfo).AssemblyQualifiedName] is MessageDialogInfo;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
