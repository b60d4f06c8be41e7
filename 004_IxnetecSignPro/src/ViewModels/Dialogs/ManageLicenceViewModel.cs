/*
 * Lets the user pick Lite, Evaluation or Enterprise licensing, applies the choice through the
 * licence service and persists the outcome in application settings. Choosing Enterprise or
 * entering a code starts a validation task. Separate continuations handle a completed check and a
 * faulted one, updating the code state, the effective status and whether saving is allowed. A
 * stored activation token decides whether the service may skip its activation check. An invalid
 * token, or a switch to Evaluation or Lite, releases the activated seat. DocumentSavingStarted and
 * DocumentSavingEnded bracket each operation and drive IsLicensing, and the dialog result is this
 * instance on save or null on cancel.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Threading.Tasks;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using System.Windows;
using Ixnetec.Licensing;
using static Ixnetec.SignPro.Services.AutoMeasurement.Client;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
	public class ManageLicenceViewModel : BindableBase, INavigationAware
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly ILicenseService _licenseService;
		private readonly ILogger _logger;

		private string _licenceCode;
		private SelectedLicence _selectedLicence;
		private LicenceStatus _licenceStatus;
		private bool _allowSaving;
		private LicenceCodeState _licenceCodeState;
		private bool _isLicensing;

		public ManageLicenceViewModel(IEventAggregator eventAggregator, ILicenseService licenseService, ILogger logger)
		{
			this.IsLicensing = false;
			this._eventAggregator = eventAggregator;
            this._licenseService = licenseService;
			// The backing field is loaded directly, so the setter, which would start a licensing
			// attempt, does not run during construction.
			this._licenceCode = Settings.Default.LicenceCode;
			this._logger = logger;

			// The view model subscribes to the same events it publishes around licensing and
			// deactivation, so IsLicensing follows both its own work and any other publisher of
			// those events.
			this._eventAggregator.GetEvent<DocumentSavingStartedEvent>().Subscribe(() =>
			{
				IsLicensing = true;
			});

			this._eventAggregator.GetEvent<DocumentSavingEndedEvent>().Subscribe(() =>
			{
				IsLicensing = false;
			});

			GoToBuyLicenseCommand = new DelegateCommand(GoToBuyLicense);
			GoToLearnLicenseCommand = new DelegateCommand(GoToLearnLicense);
			SaveCommand = new DelegateCommand(Save);
			CancelCommand = new DelegateCommand(Cancel);
		}

		private void GoToBuyLicense()
		{
			Process.Start(Resources.BuyLicenseFromEstoreURL);
		}

		private void GoToLearnLicense()
		{
			Process.Start(Resources.LearnMoreLicenseModesURL);
		}

		private void Save()
		{
			// Publishing the view model itself signals acceptance; Cancel publishes null, so the
			// receiver tells the two apart with a null check.
			this._eventAggregator.GetEvent<DialogResultAvailableEvent>().Publish(this);
		}

		private void Cancel()
		{
			this._eventAggregator.GetEvent<DialogResultAvailableEvent>().Publish(null);
		}

		public LicenceStatus LicenceStatus
		{
			get { return _licenceStatus; }
			private set
			{
				// With Enterprise selected but no code or a faulted check, the requested value is
				// ignored and Lite is stored. For example, a service status of Enterprise after a
				// fault still becomes Lite. Every set writes the value to settings and saves them.
				if (SelectedLicence == SelectedLicence.Enterprise && (LicenceCodeState == LicenceCodeState.NoCode || LicenceCodeState == LicenceCodeState.WrongCode))
				{
					_licenceStatus = LicenceStatus.Lite;
				}
				else
				{ 
					_licenceStatus = value; 
				}
				Settings.Default["LicenceStatus"] = _licenceStatus;
				Settings.Default.Save();
			}
		}
		public string LicenceCode
		{
			get { return _licenceCode; }
			set
			{
				// Each assignment starts a licensing attempt. The code is stored, the started
				// event raises IsLicensing, and one of the two continuations below applies the
				// outcome.
				_licenceCode = value;
				_eventAggregator.GetEvent<DocumentSavingStartedEvent>().Publish();
				// This is true only for a valid activation token on this machine, in which case
				// the service may skip its activation check.
				var skipActivationCheck = CheckActivationToken();
				var licensingTask = TryLicence(value, skipActivationCheck);
				licensingTask.ContinueWith(task =>
				{
					if (task.Result)
					{
						// The code state is set to ValidCode before the status, so the Enterprise
						// guard in the LicenceStatus setter does not force Lite.
						LicenceCodeState = LicenceCodeState.ValidCode;
						LicenceStatus = this._licenseService.LicenceStatus;
						this.AllowSaving = true;
						Settings.Default["LicenceCode"] = _licenceCode;
						// A fresh activation token is stored only for counted licences. A free
						// licence leaves the token empty, so the next check runs the full
						// activation.
						Settings.Default.ActivationToken = (_licenseService.CountedLicenceStatus != CountedLicenceStatus.FreeLicence) ? ActivationTokenHelper.GenerateLicenceActivationToken() : string.Empty;
						Settings.Default.Save();
					}

					else
					{
						AllowSaving = false;
						LicenceStatus = LicenceStatus.Lite;
						// Seat errors from the service map one-to-one onto code states, and any
						// other counted status is shown as SeatError.
						switch (_licenseService.CountedLicenceStatus)
						{
							case CountedLicenceStatus.SeatError: LicenceCodeState = LicenceCodeState.SeatError; break;
							case CountedLicenceStatus.SeatFull: LicenceCodeState = LicenceCodeState.SeatFull; break;
							case CountedLicenceStatus.SeatBlacklist: LicenceCodeState = LicenceCodeState.SeatBlacklist; break;
							case CountedLicenceStatus.SeatNotFound: LicenceCodeState = LicenceCodeState.SeatNotFound; break;
							default: LicenceCodeState = LicenceCodeState.SeatError; break;
						}
					}
					_licenceCode = value;
					_eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
				}, TaskContinuationOptions.OnlyOnRanToCompletion);
				licensingTask.ContinueWith(task =>
				{
					// task.Exception is an AggregateException, so its own message is generic, and
					// the inner exception's message, when present, carries the service's text.
					DisplayPopupHelper.Display(
					"MessageDialogView",
                    new MessageDialogInfo()
					{
						Title = Resources.APIErrorFinishing,
						Message = task.Exception.Message + ": " + task.Exception.InnerException?.Message,
						PrimaryButtonText = Resources.OK
					},
					true
					);
					// WrongCode is set before the status so that, with Enterprise selected, the
					// LicenceStatus setter stores Lite whatever the service reports.
					LicenceCodeState = LicenceCodeState.WrongCode;
					LicenceStatus = this._licenseService.LicenceStatus;
					_licenceCode = value;
					_eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
				}, TaskContinuationOptions.OnlyOnFaulted);
			}
		}

		/// <summary>
		/// Decides whether licensing may skip the activation check. An empty token, or one bound to
		/// another machine, gives false. A valid token gives true. An invalid token starts a
		/// deactivation and gives false.
		/// </summary>
		private bool CheckActivationToken()
		{
			string token = Settings.Default.ActivationToken;
			bool skipLicenceActivationCheck = false;

			if (!string.IsNullOrEmpty(token))
				switch (ActivationTokenHelper.CheckActivationToken(Settings.Default.ActivationToken))
				{
					case ActivationTokenHelper.TokenStatus.InvalidMachine:
						break;
					case ActivationTokenHelper.TokenStatus.Valid:
						skipLicenceActivationCheck = true;
						break;
					//If the machine has stolen/legitimately moved token, try to deactivate the license for that device:
					case ActivationTokenHelper.TokenStatus.Invalid:
						// The returned task is not awaited, so the licence check goes ahead while
						// the deactivation runs.
						TryDeactivate();
						break;
				}
			return skipLicenceActivationCheck;
		}
		/// <summary>
		/// Runs the service call on the thread pool; any exception it throws faults the returned
		/// task, which the OnlyOnFaulted continuations then report.
		/// </summary>
		private async Task<bool> TryLicence(string lic, bool skipActivationCheck = false)
		{
			return await Task.Run(() => { return this._licenseService.SetLicenceStringAsync(lic, skipActivationCheck); });
		}
		private async Task TryDeactivate()
		{
			await Task.Run(() =>
			{
				DeactivateLicence();
			});
		}
		
		public LicenceCodeState LicenceCodeState
		{
			get { return _licenceCodeState; }
			set
			{
				// Setting ValidCode also enables saving; every other state leaves AllowSaving to
				// the caller.
				if (value == LicenceCodeState.ValidCode)
				{
					AllowSaving = true;
				}
				this.SetProperty(ref _licenceCodeState, value); }
		}
		public SelectedLicence SelectedLicence
		{
			get { return _selectedLicence; }
			// Applies a licence choice before storing it. Enterprise validates the current code.
			// Evaluation and Lite first release any activated seat when a token exists and the
			// connection check passes, then switch the service mode.
			set
			{
				switch (value)
				{
					case SelectedLicence.Enterprise:
						if (string.IsNullOrEmpty(LicenceCode))
						{
							// With no code there is nothing to validate, so Enterprise is refused
							// with NoCode, and the status read at the end becomes Lite through the
							// guard.
							LicenceCodeState = LicenceCodeState.NoCode;
							AllowSaving = false;
						}
						else
						{
							_eventAggregator.GetEvent<DocumentSavingStartedEvent>().Publish();
							var skipActivationCheck = CheckActivationToken();
							var licensingTask = TryLicence(LicenceCode, skipActivationCheck);
							licensingTask.ContinueWith(task =>
							{
								if (task.Result)
								{
									// Assigning through the property runs the LicenceCode setter,
									// which stores the code and starts another check whose
									// continuations also apply their result.
									LicenceCode = LicenceCode;
									LicenceCodeState = LicenceCodeState.ValidCode;
									AllowSaving = true;
									Settings.Default["LicenceCode"] = LicenceCode;
									Settings.Default.ActivationToken = (_licenseService.CountedLicenceStatus != CountedLicenceStatus.FreeLicence) ? ActivationTokenHelper.GenerateLicenceActivationToken() : string.Empty;
									Settings.Default.Save();
								}
								else
								{
									AllowSaving = false;
									LicenceStatus = LicenceStatus.Lite;
									LicenceCode = "";
									switch (_licenseService.CountedLicenceStatus)
									{
										case CountedLicenceStatus.SeatError: LicenceCodeState = LicenceCodeState.SeatError; break;
										case CountedLicenceStatus.SeatFull: LicenceCodeState = LicenceCodeState.SeatFull; break;
										case CountedLicenceStatus.SeatBlacklist: LicenceCodeState = LicenceCodeState.SeatBlacklist; break;
										case CountedLicenceStatus.SeatNotFound: LicenceCodeState = LicenceCodeState.SeatNotFound; break;
										default: LicenceCodeState = LicenceCodeState.SeatError; break;
									}
								}
								_eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
							}, TaskContinuationOptions.OnlyOnRanToCompletion);

							licensingTask.ContinueWith(task =>
							{
								DisplayPopupHelper.Display(
									"MessageDialogView",
									new MessageDialogInfo
									{
										Title = Resources.APIErrorFinishing,
										Message = task.Exception.Message + ": " + task.Exception.InnerException?.Message,
										PrimaryButtonText = Resources.OK
									}, 
									true
								);
								LicenceCodeState = LicenceCodeState.WrongCode;
								LicenceStatus = this._licenseService.LicenceStatus;
								_licenceCode = LicenceCode;
                                _eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
							}, TaskContinuationOptions.OnlyOnFaulted);

						}
						break;
					case SelectedLicence.Evaluation:
						try
						{
							if (!string.IsNullOrEmpty(Settings.Default.ActivationToken) && ActivationTokenHelper.CheckConnection())
							{
								// DeactivateLicence is async void, so it returns at its first
								// await and the mode switch below runs before the deactivation
								// finishes.
								DeactivateLicence();
							}
							this._licenseService.ToEvaluationMode();
							AllowSaving = true;
						}
						catch (LicenseExpiredException)
						{
							// An expired evaluation disables saving; the selection is still stored
							// after the switch.
							AllowSaving = false;
							break;
						}
						break;
					case SelectedLicence.Lite:
						if (!string.IsNullOrEmpty(Settings.Default.ActivationToken) && ActivationTokenHelper.CheckConnection())
						{
							DeactivateLicence();
						}
						this._licenseService.ToLiteMode();
						AllowSaving = true;
						break;
					default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
				}

				// For Enterprise with a code, the logged state can be the one from before the
				// asynchronous check, since its continuations may not have run yet.
				TrackEvent("LicenceChangeAttempted", sender: "ManageLicenceView", $"{value} - {LicenceCodeState}");
				// The selection is stored before the status is read, so the Enterprise guard in
				// the LicenceStatus setter sees the new choice.
				SetProperty(ref _selectedLicence, value);
				LicenceStatus = this._licenseService.LicenceStatus;
			}
		}

		/// <summary>
		/// Releases the seat of the stored licence code for the machine recorded in the activation
		/// token. On success the stored code and token are cleared and the status is set to Error;
		/// otherwise a seat-specific message is shown and logged. The ended event is published on
		/// every path, including exceptions.
		/// </summary>
		private async void DeactivateLicence()
		{
			_eventAggregator.GetEvent<DocumentSavingStartedEvent>().Publish();

			// The deactivation task starts here, before the version is read and before the task is
			// awaited.
			var licensingTask = DeactivateLicenceTask(Settings.Default.LicenceCode);

			var version = Assembly.GetExecutingAssembly().GetName().Version;

			try
			{
				// Awaiting rethrows a fault from the deactivation, which the catch below turns
				// into a popup.
				await Task.Run(() => { return licensingTask; });
                if (licensingTask.Result)
				{
					Settings.Default.LicenceCode = "";
					Settings.Default.ActivationToken = "";
					Settings.Default.LicenceStatus = LicenceStatus.Error;
					Settings.Default.Save();
				}
				else
				{
					string message = "";
					switch (_licenseService.CountedLicenceStatus)
					{
						case CountedLicenceStatus.SeatError: message = Resources.SeatErrorLicenceCodeStatusDescription; break;
						case CountedLicenceStatus.SeatFull: message = Resources.SeatFullLicenceCodeStatusDescription; break;
						case CountedLicenceStatus.SeatBlacklist: message = Resources.SeatBlacklistLicenceCodeStatusDescription; break;
						case CountedLicenceStatus.SeatNotFound: message = Resources.SeatNotFoundLicenceCodeStatusDescription; break;
                        // Unlike the licensing paths, InvalidMachine gets its own message here.
                        case CountedLicenceStatus.InvalidMachine: message = Resources.SeatErrorMachineNotFound; break;
                        default: message = Resources.SeatErrorLicenceCodeStatusDescription; break;
					}
					DisplayPopupHelper.Display(
					 "MessageDialogView",
					 new MessageDialogInfo()
					 {
						 Title = string.Format("{0} {1}", Resources.SingProVersionName, version),
						 Message = message,
						 PrimaryButtonText = Resources.OK
					 },
					 true
				 );
					this._logger.Error("DeactivateLicence failed: " + message);
				}
			}
			catch (Exception e)
			{
				DisplayPopupHelper.Display(
					  "MessageDialogView",
					  new MessageDialogInfo()
					  {
						  Title = string.Format("{0} {1}",Resources.SingProVersionName, version),
						  Message = e.Message + ": " + e.InnerException?.Message,
						  PrimaryButtonText = Resources.OK
					  },
					  true
				 );
			}
			_eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
		}

		private async Task<bool> DeactivateLicenceTask(string lic)
		{
			var activationToken = Settings.Default.ActivationToken;
			// The machine id comes from the stored activation token, so the seat released is the
			// one that token was issued for.
			var machineId = ActivationTokenHelper.GetMachineIdFromActivationToken(activationToken);

			return await Task.Run(() => { return _licenseService.DeactivateLicence(lic, machineId, _logger); });
		}

		public bool AllowSaving
		{
			get { return _allowSaving; }
			set { this.SetProperty(ref _allowSaving, value); }
		}
		public bool IsLicensing
		{
			get { return _isLicensing; }
			// Raises a change notification on every set, even when the value is unchanged.
			set { _isLicensing = value; RaisePropertyChanged("IsLicensing"); }
		}

		public ICommand GoToBuyLicenseCommand { get; set; }
		public ICommand GoToLearnLicenseCommand { get; set; }
		public ICommand SaveCommand { get; set; }
		public ICommand CancelCommand { get; set; }
		#region INavigationAware

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			TrackScreenView("ManageLicenceView");
            // The current status arrives keyed by the enum's assembly-qualified name. Lite and
            // Error select Lite, Evaluation selects Evaluation, and the three Enterprise statuses
            // select Enterprise. Assigning SelectedLicence runs its setter, so opening the dialog
            // revalidates or deactivates. A missing parameter changes nothing, and an unlisted
            // enum value throws.
            var licenceStatus = navigationContext.Parameters[typeof(LicenceStatus).AssemblyQualifiedName];
            if (licenceStatus is LicenceStatus)
			{
                switch ((LicenceStatus) licenceStatus)
				{
					case LicenceStatus.Lite:
					case LicenceStatus.Error:
						SelectedLicence = SelectedLicence.Lite;
						break;
					case LicenceStatus.Evaluation:
						SelectedLicence = SelectedLicence.Evaluation;
						break;
					case LicenceStatus.Enterprise:
					case LicenceStatus.Enterprise_Trial:
					case LicenceStatus.Enterprise_Trial_Expired:
						SelectedLicence = SelectedLicence.Enterprise;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// Returning true lets Prism reuse this instance for every navigation to the view.
			return true;
		}
		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}

		#endregion

	}
}
