/*
 * Backs a popup that either publishes RetrieveDocumentFromDtuEvent or simply closes. Retrieve
 * sends the original screen values and window state set from outside as a tuple. Both actions then
 * raise ClosingRequest so the owner can close the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Ixnetec.SignPro.Framework.PubSubEvents;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class ScreenControlPopupViewModel : BindableBase
    {
        private readonly IEventAggregator _aggregator;
        public event EventHandler ClosingRequest;
        /// <summary>
        /// Both values are read only when RetrieveDocument publishes them; if they were never set,
        /// null and the default WindowState are sent.
        /// </summary>
        public Dictionary<string, double> OriginalScreen { private get; set; }
        public WindowState WindowState { private get; set; }

        public DelegateCommand RetrieveDocumentCommand { get; }
        public ICommand CancelCommand { get; }

        public ScreenControlPopupViewModel(IEventAggregator aggregator)
        {
            _aggregator = aggregator;
            RetrieveDocumentCommand = new DelegateCommand(RetrieveDocument);
            CancelCommand = new DelegateCommand(Cancel);
        }

        protected void OnClosingRequest()
        {
            // With no subscriber attached, the request does nothing.
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        private void Cancel()
        {
            OnClosingRequest();
        }

        private void RetrieveDocument()
        {
            _aggregator.GetEvent<RetrieveDocumentFromDtuEvent>().Publish(new Tuple<Dictionary<string, double>, WindowState>(OriginalScreen, WindowState));
            OnClosingRequest();
        }

    }
}
