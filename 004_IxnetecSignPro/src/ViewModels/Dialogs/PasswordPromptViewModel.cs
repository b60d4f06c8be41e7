/*
 * Backs a password prompt whose OK publishes the entered SecureString as the dialog result and
 * whose Cancel publishes null. Navigation fills the title and message from a DialogInfo parameter,
 * and leaving the view clears them.
 */
using System.Security;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Ixnetec.SignPro.Framework.PubSubEvents;
using static Ixnetec.SignPro.Services.AutoMeasurement.Client;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class PasswordPromptViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _aggregator;
        private SecureString _password;
        private string _message;
        private string _title;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public SecureString Password
        {
            get => _password;
            // The setter raises no property change but re-evaluates OkCommand, so the OK button
            // enables as soon as a non-empty password is set.
            set
            {
                _password = value;
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand OkCommand { get;  }
        public ICommand CancelCommand { get;  }

        public PasswordPromptViewModel(IEventAggregator aggregator)
        {
            _aggregator = aggregator;
            OkCommand = new DelegateCommand(Ok, CanExecuteOk);
            CancelCommand = new DelegateCommand(Cancel);
        }

        private bool CanExecuteOk()
        {
            // A null password lifts the comparison to null, and null > 0 is false, so OK stays
            // disabled for a null password as well as an empty one.
            return _password?.Length > 0;
        }

        private void Cancel()
        {
            _aggregator.GetEvent<DialogResultAvailableEvent>().Publish(null);
        }

        private void Ok()
        {
            _aggregator.GetEvent<DialogResultAvailableEvent>().Publish(_password);
        }

        #region INavigationAware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            TrackScreenView("PasswordPromptView");
            // A missing or differently typed parameter leaves the title and message unchanged.
            var info = navigationContext.Parameters[typeof(DialogInfo).AssemblyQualifiedName] as DialogInfo;
            if (info != null)
            {
                Title = info.Title;
                Message = info.Message;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters[typeof(DialogInfo).AssemblyQualifiedName] is DialogInfo;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clearing the texts makes a reused instance start blank until the next parameter is
            // applied.
            Title = string.Empty;
            Message = string.Empty;
        }

        #endregion

    }
}
