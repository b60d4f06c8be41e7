/*
 * Drives the tabbed licence-terms dialog. On navigation it reads a string parameter to pick the
 * tab, and its Close command publishes null on DialogResultAvailableEvent to dismiss the dialog.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Services;
using System.Windows.Input;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class EulaAndTermsViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private int _selectedIndex;

        public EulaAndTermsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            CloseCommand = new DelegateCommand(Close);
        }

        private void Close()
        {
            _eventAggregator.GetEvent<DialogResultAvailableEvent>().Publish(null);
        }

        public ICommand CloseCommand { get; set; }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            AutoMeasurement.Client.TrackScreenView("EulaAndTermsView");
            // The parameter is looked up under the assembly-qualified name of System.String. A
            // missing or non-string value leaves SelectedIndex unchanged, and any string other
            // than "eula", such as "privacy", selects tab 0.
            if (navigationContext.Parameters[typeof(string).AssemblyQualifiedName] is string viewName)
            {
                // Eula is the second TabItem.
                SelectedIndex = viewName == "eula" ? 1 : 0;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse the existing instance for every navigation, so
            // OnNavigatedTo can run again and reset the tab.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
