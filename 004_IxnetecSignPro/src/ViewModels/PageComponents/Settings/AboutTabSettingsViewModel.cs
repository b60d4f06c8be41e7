using System;
using System.Diagnostics;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Ixnetec.SignPro.Framework.PubSubEvents;
using System.Windows.Input;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.ViewModels.Dialogs;
using System.Threading.Tasks;
using Ixnetec.SignPro.Extensions;
using Ixnetec.Licensing;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
	using Settings = Ixnetec.SignPro.Properties.Settings;

	/// <summary>
	/// Represents the ViewModel for the About Tab in Settings view.
	/// </summary>
	public class AboutTabSettingsViewModel : BindableBase
	{
		#region Fields
		/// <summary>
		/// The <see cref="IEventAggregator" />.
		/// </summary>
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// The <see cref="ILicenseService" />.
		/// </summary>
		private readonly ILicenseService _licenseService;

		/// <summary>
		/// The application's mode.
		/// </summary>
		private string _licenceMode;

		/// <summary>
		/// The application's logger.
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>
		/// The save button's visibility status.
		/// </summary>
		private Visibility _buttonVisibility;
		private Visibility _deactivateVisibility;

		/// <summary>
		/// The expiration label's visibility.
		/// </summary>
		private Visibility _expirationTimeLabelVisibility;

		/// <summary>
		/// The expire time.
		/// </summary>
		private string _expireTime;

		/// <summary>
		/// Whether the application have opened documents or not
		/// </summary>
		private bool _appHasOpenDocuments;

		/// <summary>
		/// Whether the application have opened documents or not.
		/// </summary>
		private bool AppHasOpenDocuments
		{
			get { return _appHasOpenDocuments; }
			set { SetProperty(ref _appHasOpenDocuments, value); }
		}
		private bool _isManageLicenseEnabled = true;
		private bool _isDeactivateLicenseEnabled = true;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the AboutTabSettingsViewModel class.
		/// </summary>
		/// <param name="eventAggregator">The <see cref="IEventAggregator" />.</param>
		/// <param name="licenseService">The <see cref="ILicenseService" />.</param>
		/// <param name="logger">The application's logger.</param>
		public AboutTabSettingsViewModel(IEventAggregator eventAggregator, ILicenseService licenseService, ILogger logger)
		{
			_spinnerVisibility = Visibility.Hidden;

			_eventAggregator = eventAggregator;
			_licenseService = licenseService;
			_logger = logger;

			ResolveLicenceUi();

			NavigateToGoogleAnalyticsViewCommand = new DelegateCommand(NavigateToGoogleAnalyticsView);
			NavigateToEulaViewCommand = new DelegateCommand(NavigateToEulaView);
			NavigateToPrivacyNoticeViewCommand = new DelegateCommand(NavigateToPrivacyNoticeView);
			GoToSignProWebSiteCommand = new DelegateCommand(GoToSignProWebSite);
			GoToUpdateLicenceViewCommand = new DelegateCommand(GoToLicenceView);
			DeactivateMachineCommand = new DelegateCommand(DeactivateLicence);

			_eventAggregator.GetEvent<DocumentSavingStartedEvent>().Subscribe(() =>
			{
				SpinnerVisibility = Visibility.Visible;
			});
			_eventAggregator.GetEvent<DocumentSavingEndedEvent>().Subscribe(() =>
			{
				SpinnerVisibility = Visibility.Hidden;
			});

			_eventAggregator.GetEvent<HasOpenedDocumentsEvent>().Subscribe(OnHasOpenedDocumentsEvent);
			_eventAggregator.GetEvent<RequestHasOpenedDocumentsEvent>().Publish();
		}

		private async void DeactivateLicence()
		{
			var result = DisplayPopupHelper.DisplayForValueResult<bool>("MessageDialogView", new MessageDialogInfo()
			{
				Title = Resources.ButtonDeactivate,
				Message = Resources.DeactivateAndStartLiteMode,
				PrimaryButtonText = Resources.Cancel,
				SecondButtonText = Resources.Deactivate,
			});

			// The dialog's primary button is Cancel, so a false result means the user chose
			// Deactivate; any other result leaves everything untouched.
			if (result == false)
			{
				// Shows the spinner for the whole deactivation; the matching ended event is
				// published after both the success and failure paths so the spinner is always
				// hidden again.
				_eventAggregator.GetEvent<DocumentSavingStartedEvent>().Publish();

				// Reads the licence code before anything is cleared, because the success branch
				// below wipes it from the settings.
				var licensingTask = DeactivateLicenceTask(Settings.Default.LicenceCode);
				try
				{
					await Task.Run(() => licensingTask);
					// The task has already completed at this point, so reading Result does not
					// block the UI thread.
					if (licensingTask.Result)
					{
						// Local state is reset to Lite only after the service confirms
						// deactivation, so a failed call keeps the existing licence code and
						// token.
						_licenseService.ToLiteMode();
						Settings.Default.LicenceCode = "";
						Settings.Default.ActivationToken = "";
						Settings.Default.LicenceStatus = LicenceStatus.Lite;
						Settings.Default.Save();

						ResolveLicenceUi();
					}
					else
					{
						var errorMessage = "";
						// The reason for the failure comes from the service's counted status; any
						// status not listed falls back to the generic licence code message.
						switch (_licenseService.CountedLicenceStatus)
						{
							case CountedLicenceStatus.LicenceCodeError:
								errorMessage = Resources.SeatErrorLicenceCodeStatusDescription;
								break;
							case CountedLicenceStatus.SeatFull:
								errorMessage = Resources.SeatFullLicenceCodeStatusDescription;
								break;
							case CountedLicenceStatus.SeatInBlacklist:
								errorMessage = Resources.SeatBlacklistLicenceCodeStatusDescription;
								break;
							case CountedLicenceStatus.DecryptKeyMismatch:
								errorMessage = Resources.SeatNotFoundLicenceCodeStatusDescription;
								break;
							case CountedLicenceStatus.MachineNotFound:
								errorMessage = Resources.SeatErrorMachineNotFound;
								break;
							default:
								errorMessage = Resources.SeatErrorLicenceCodeStatusDescription;
								break;
						}
						DisplayPopupHelper.Display("MessageDialogView", new MessageDialogInfo()
						{
							Title = VersionName,
							Message = errorMessage,
							PrimaryButtonText = Resources.OK,
						});

						ResolveLicenceUi();

						_logger.Error("DeactivateLicenceTask failed: " + errorMessage);
					}
				}
				catch (Exception ex)
				{
					// The message shows the inner exception's text after a colon; with no inner
					// exception it ends in ": " and nothing more.
					DisplayPopupHelper.Display("MessageDialogView", new MessageDialogInfo()
					{
						Title = VersionName,
						Message = ex.Message + ": " + ex.InnerException?.Message,
						PrimaryButtonText = Resources.OK,
					});
					ResolveLicenceUi();
				}

				_eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
			}
		}

		private async Task<bool> DeactivateLicenceTask(string lic)
		{
			var activationToken = Settings.Default.ActivationToken;
			// The machine id is taken from the stored activation token rather than from the
			// current machine.
			var machineId = ActivationTokenHelper.GetMachineIdFromActivationToken(activationToken);

			return await Task.Run(() => _licenseService.DeactivateLicence(lic, machineId, _logger));
		}
		#endregion

		#region Methods
		/// <summary>
		/// Handles the <see cref="HasOpenedDocumentsEvent" />.
		/// </summary>
		/// <param name="hasOpenedDocuments">Whether the application have opened document or not.</param>
		private void OnHasOpenedDocumentsEvent(bool hasOpenedDocuments)
		{
			AppHasOpenDocuments = hasOpenedDocuments;
		}

		/// <summary>
		/// Navigates to the Google Analytics page.
		/// </summary>
		private void NavigateToGoogleAnalyticsView()
		{
			DisplayPopupHelper.Display("GoogleAnalyticsView");
		}

		/// <summary>
		/// Opens the EULA and Terms build-in pdf file.
		/// </summary>
		private void NavigateToEulaView()
		{
			var popupResult = DisplayPopupHelper.Display("EulaAndTermsView", "eula");
		}

		/// <summary>
		/// Opens the Privacy Notice build-in pdf file.
		/// </summary>
		private void NavigateToPrivacyNoticeView()
		{
			var popupResult = DisplayPopupHelper.Display("EulaAndTermsView", "privacy");
		}

		/// <summary>
		/// Opens the Ixnetec Sign Pro PDF web page.
		/// </summary>
		private void GoToSignProWebSite()
		{
			var url = "https://vendor.example/products/sign-pro-pdf";
			Process.Start(url);
		}

		/// <summary>
		/// Displays the view to manage the licence.
		/// </summary>
		private void GoToLicenceView()
		{
			// The status and code are captured before the dialog opens so they can be restored if
			// the user cancels.
			LicenceStatus oldLicenceStatus = _licenseService.LicenceStatus;
			string oldLicenceCode = _licenseService.LicenceString;

			//Block opening licence dialog if there are any opened documents.
			if (AppHasOpenDocuments)
			{
				DisplayPopupHelper.Display("MessageDialogView", new MessageDialogInfo
				{
					Title = Resources.LicenceUpgrade,
					Message = Resources.LicenceUpgradeCloseDocumentsMessage,
					PrimaryButtonText = Resources.OK,
				});
				return;
			}

			// Returns null, or a view model whose status is Unlicensed, when the user cancels or
			// switches modes.
			ManageLicenceViewModel viewModel = DisplayPopupHelper.DisplayForResult<ManageLicenceViewModel>("ManageLicenceView", _licenseService.LicenceStatus);

			//Check whether the user opted to cancel or to switch modes (in which case the view model is null)
			if (viewModel == null || viewModel.LicenceStatus == LicenceStatus.Unlicensed)
			{
				//The view model must be null in which case <viewModel.LicenceStatus> => NullReferenceException(), OR
				//The user opted to cancel (<viewModel.LicenceStatus> == LicenceStatus.Unlicensed) but may have switched modes e.g. eval=>lite, lite/full=>eval.
				switch (oldLicenceStatus)
				{
					case LicenceStatus.Unlicensed:
					case LicenceStatus.Evaluation:
						try //If the licence is expired, stay in limited mode i.e. lite
						{
							Settings.Default.ActivationToken = "";   //restore the default settings to avoid garbage value
							Settings.Default[nameof(Settings.Default.LicenceCode)] = "";
							_licenseService.ToEvaluationMode();
						}
						catch (LicenseExpiredException)
						{
							DisplayPopupHelper.Display("MessageDialogView", new MessageDialogInfo
							{
								Title = Resources.LicenseExpiredTitle,
								Message = Resources.LicenseExpiredMessage,
								PrimaryButtonText = Resources.OK,
							});
							_licenseService.ToLiteMode();
							ResolveLicenceUi();
						}
						break;
					case LicenceStatus.Lite:
						Settings.Default.ActivationToken = "";   //restore the default settings to avoid garbage value
						Settings.Default[nameof(Settings.Default.LicenceCode)] = "";
						_licenseService.ToLiteMode();
						break;
					case LicenceStatus.NonCounting:
					case LicenceStatus.Counting:
					case LicenceStatus.Standard:
						// Blocks on the async call to re-apply the previous licence code before
						// the old status is written back.
						bool updateStatus = _licenseService.SetLicenceStringAsync(oldLicenceCode).Result;
						Settings.Default[nameof(Settings.Default.LicenceCode)] = oldLicenceCode;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				// Restores the status captured before the dialog, even when the Evaluation branch
				// fell back to Lite after an expired licence.
				Settings.Default[nameof(Settings.Default.LicenceStatus)] = oldLicenceStatus;
				Settings.Default.Save();
			}
			else
			{
				//Notify subscribers that the licence has been changed.
				_eventAggregator.GetEvent<LicenceChangedEvent>().Publish();
				ResolveLicenceUi();
			}
		}

		private void ResolveLicenceUi()
		{
			// The Deactivate button needs both a token that is not NotValid and a working
			// connection.
			var tokenState = ActivationTokenHelper.CheckActivationToken(Settings.Default.ActivationToken);
			var tokenIsOk = tokenState != ActivationTokenHelper.TokenStatus.NotValid;
			DeactivateVisibility = tokenIsOk && ActivationTokenHelper.CheckConnection() ? Visibility.Visible : Visibility.Hidden;

			switch (_licenseService.LicenceStatus)
			{
				case LicenceStatus.Evaluation: //Evaluation mode.
					IsManageLicenseEnabled = true;
					ExpirationTimeLabelVisibility = Visibility.Collapsed;
					LicenceMode = Resources.LicenceEvaluationMode;
					break;
				case LicenceStatus.Lite:
					IsManageLicenseEnabled = true;
					ExpirationTimeLabelVisibility = Visibility.Collapsed;
					LicenceMode = Resources.LicenceLiteMode;
					break;
				case LicenceStatus.Standard: //Standard Licence.
				case LicenceStatus.Counting: //Counting Licence.
				case LicenceStatus.NonCounting: //Non-counting Licence.
					// With a valid activation token, a full licence can only be deactivated, not
					// managed; managing is enabled only when the token is not valid.
					IsManageLicenseEnabled = !tokenIsOk;
					ExpirationTimeLabelVisibility = Visibility.Visible;
					LicenceMode = Resources.FullMode;

					// With no expiry value, ExpireTime keeps whatever text it held before.
					DateTime? licenceExpiry = _licenseService.LicenceExpiry;
					if (licenceExpiry.HasValue)
					{
						ExpireTime = Resources.ExpirationDate + " " + licenceExpiry.Value.ToShortDateString();
					}
					break;
				// An Unlicensed status leaves the label, mode text and manage flag as they already
				// were.
				case LicenceStatus.Unlicensed:
					break;
			}

			// This setting is applied last, so it overrides every state set above.
			if (Settings.Default.DisableLicenceSettingsUI)
			{
				DeactivateVisibility = Visibility.Hidden;
				IsManageLicenseEnabled = false;
			}

		}

		#endregion

		#region Commands
		/// <summary>
		/// Going to the <see cref="ICommand" /> for navigation.
		/// </summary>
		public ICommand NavigateToGoogleAnalyticsViewCommand { get; set; }

		/// <summary>
		/// Going to the <see cref="ICommand" /> used to open the EULA and Terms pdf file.
		/// </summary>
		public ICommand NavigateToEulaViewCommand { get; set; }

		/// <summary>
		/// Going to the <see cref="ICommand" /> used to open the Privacy Notice pdf file.
		/// </summary>
		public ICommand NavigateToPrivacyNoticeViewCommand { get; set; }

		/// <summary>
		/// Going to the <see cref="ICommand" /> used to open the Ixnetec Sign Pro PDF web page.
		/// </summary>
		public ICommand GoToSignProWebSiteCommand { get; set; }

		/// <summary>
		/// Going to the <see cref="ICommand" /> used for the licence.
		/// </summary>
		public DelegateCommand GoToUpdateLicenceViewCommand { get; set; }

		/// <summary>
		/// Going to the <see cref="ICommand" /> used to deactivate the licence.
		/// </summary>
		public DelegateCommand DeactivateMachineCommand { get; set; }

		/// <summary>
		/// Raises a change notification on every set, even when the value is unchanged.
		/// </summary>
		private Visibility _spinnerVisibility = Visibility.Hidden;
		/// <summary>
		/// Gets or sets the Spinner Visibility
		/// </summary>
		public Visibility SpinnerVisibility
		{
			get { return _spinnerVisibility; }
			set
			{
				_spinnerVisibility = value;
				RaisePropertyChanged(nameof(SpinnerVisibility));
			}
		}
        #endregion

        #region Properties
        public Visibility ButtonVisibility
        {
            get { return _buttonVisibility; }
            set { SetProperty(ref _buttonVisibility, value); }
        }

        public Visibility DeactivateVisibility
        {
            get { return _deactivateVisibility; }
            set
            {
                SetProperty(ref _deactivateVisibility, value);
            }
		}

		public bool IsManageLicenseEnabled
		{
			get { return _isManageLicenseEnabled; }
			set
			{
				SetProperty(ref _isManageLicenseEnabled, value);
			}
		}

		public bool IsDeactivateLicenseEnabled
		{
			get { return _isDeactivateLicenseEnabled; }
			set
			{
				SetProperty(ref _isDeactivateLicenseEnabled, value);
			}
		}

		/// <summary>
		/// Gets or sets the expiration label visibility.
		/// </summary>
		public Visibility ExpirationTimeLabelVisibility
        {
            get { return _expirationTimeLabelVisibility; }
            set { SetProperty(ref _expirationTimeLabelVisibility, value); }
        }

        /// <summary>
        /// Gets or sets the expire time.
        /// </summary>
        public string ExpireTime
        {
            get { return _expireTime; }
            set { SetProperty(ref _expireTime, value); }
        }

        /// <summary>
        /// Gets or sets the application's mode.
        /// </summary>
        public string LicenceMode
        {
            get { return _licenceMode; }
            set { SetProperty(ref _licenceMode, value); }
        }


        /// <summary>
        /// Gets the version name along with the OS architecture.
        /// </summary>
        public string VersionName
        {
            get
            {
                //Check whether the system is 64 bit or not
                string bitSystemType = Environment.Is64BitProcess ? "(x64)" : "(x86)";

                //Get the assembly informational version attribute
                var version =
                    $"{Resources.SingProVersionName} {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} {bitSystemType}";

                return version;
            }
        }
		#endregion
	}
}
