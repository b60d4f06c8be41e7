/*
 * Lets the user toggle analytics opt-in. The value is loaded from settings at construction and
 * written back only by Save, which also updates the opt-out state. Both Save and Cancel close the
 * dialog by publishing null.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using System.Windows.Input;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
	public class GoogleAnalyticsViewModel : INavigationAware
	{
		private readonly IEventAggregator _eventAggregator;

		public GoogleAnalyticsViewModel(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			// This class does not derive from BindableBase and IsGoogleAnalyticsInUse raises no
			// change notification, so the view sees only this initial value and its own edits.
			IsGoogleAnalyticsInUse = Settings.Default.UseGoogleAnalytics;
			SaveCommand = new DelegateCommand(Save);
			CancelCommand = new DelegateCommand(Cancel);
		}

		private void Save()
		{
			Settings.Default.UseGoogleAnalytics = IsGoogleAnalyticsInUse;
			Settings.Default.Save();
			// The opt-out flag is the inverse of the checkbox, so unchecking it turns measurement
			// off.
			AutoMeasurement.SetOptOut(!IsGoogleAnalyticsInUse);
			_eventAggregator.GetEvent<DialogResultAvailableEvent>().Publish(null);
		}

		private void Cancel()
		{
			// Cancel writes nothing, so a toggled value is dropped from settings and stays only in
			// this instance.
			_eventAggregator.GetEvent<DialogResultAvailableEvent>().Publish(null);
		}

		public ICommand SaveCommand { get; set; }

		public ICommand CancelCommand { get; set; }

		public bool IsGoogleAnalyticsInUse { get; set; }

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			AutoMeasurement.Client.TrackScreenView("GoogleAnalyticsView");
		}

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}
	}
}
