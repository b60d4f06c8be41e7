/*
 * Collects a signatory name and reason, publishing them as SignatureInfoSettings when OK is
 * pressed or null on cancel. Navigation pre-fills both fields from the first SignatureInfoSettings
 * parameter, and each edit re-evaluates whether OK is allowed. OnNavigatedTo, CanExecuteOk and Ok
 * are virtual, so derived dialogs can change loading, validation and the published result.
 */
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Properties;
using static Ixnetec.SignPro.Services.AutoMeasurement.Client;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class SignatoryInfoViewModel : BindableBase, INavigationAware
    {
        protected readonly IEventAggregator _aggregator;
        private string _name;
        private string _reason;
        private bool _showDialogTitle;
        private bool _isDefaultSettings;
        private bool _nameEnabled = true;
        private bool _reasonEnabled = true;

        public string Name
        {
            get { return _name; }
            // Every set raises the change notification, even for an unchanged value, then
            // re-checks OkCommand.
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
                OkCommand.RaiseCanExecuteChanged();
            }
        }
        public string Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                RaisePropertyChanged("Reason");
                OkCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IsNameEnabled
        {
            get
            {
                return _nameEnabled;
            }
            set
            {
                _nameEnabled = value;
                RaisePropertyChanged("IsNameEnabled");
            }
        }
        public bool IsReasonEnabled
        {
            get
            {
                return _reasonEnabled;
            }
            set
            {
                _reasonEnabled = value;
                RaisePropertyChanged("IsReasonEnabled");
            }
        }

        public DelegateCommand OkCommand { get;  }
        public ICommand CancelCommand { get;  }

        public SignatoryInfoViewModel(IEventAggregator aggregator)
        {
            _aggregator = aggregator;
            OkCommand = new DelegateCommand(Ok, CanExecuteOk);
            CancelCommand = new DelegateCommand(Cancel);
        }

        #region INavigationAware
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter is found by value type rather than by key, so any key works; with
            // several matches, the first in enumeration order wins.
            var info = navigationContext.Parameters.Where(p => p.Value is SignatureInfoSettings).Select(p => p.Value).FirstOrDefault() as SignatureInfoSettings;
            if (info != null)
            {
                Name = info.SignatoryName;
                Reason = info.SignatoryReason;
            }
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
           
        }

        #endregion

        #region Commands
        protected virtual bool CanExecuteOk()
        {
            return DefaultsValid();
        }

        /// <summary>
        /// OK is allowed when at least one field has visible text and the other holds text, null or
        /// empty. For example, name "X" with reason null passes, and name "X" with reason "  "
        /// fails. Name "" with reason "Y" passes, name "  " with reason "Y" fails, and both empty
        /// fails.
        /// </summary>
        private bool DefaultsValid()
        {
            if (!string.IsNullOrWhiteSpace(_name))
            {
                return (!string.IsNullOrWhiteSpace(_reason)) || string.IsNullOrEmpty(_reason);
            }
            else if (!string.IsNullOrWhiteSpace(_reason))
            {
                return (!string.IsNullOrWhiteSpace(_name)) || string.IsNullOrEmpty(_name);
            }
            return false;
        }

        protected void Cancel()
        {
            _aggregator.GetEvent<DialogResultAvailableEvent>().Publish(null);
        }

        protected virtual void Ok()
        {
            // Fields are published as entered: whitespace is not trimmed, and an empty field stays
            // empty or null.
            var signatureInfo = new SignatureInfoSettings() { SignatoryName = _name, SignatoryReason = _reason };
            _aggregator.GetEvent<DialogResultAvailableEvent>().Publish(signatureInfo);
        }
        #endregion
    }
}
