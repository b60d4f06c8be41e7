/*
 * Backs the general settings tab. Each property is loaded from application settings in the
 * constructor, and on set it writes back and saves; some changes are also reported through
 * Client.TrackEvent. The PDF document mode is read and written through ISignatureSettingsService
 * rather than through settings directly. The view model subscribes to the open-documents event and
 * then publishes a request for it, and it blocks font-embedding changes while documents are open.
 * On a licence change it re-raises the licence-dependent properties so that bindings read them
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.ViewModels.Dialogs;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
	using Settings = Ixnetec.SignPro.Properties.Settings;

	public class GeneralTabViewModel : BindableBase
	{

		private List<SignInkWidthModel> _signInkWidths;
		private readonly ISignatureSettingsService _settingsService;
		private readonly ILicenseService _licenseService;
		private string _documentsSaveLocation;
		private bool _isDefaultZoomUsed;
		private double _defaultZoom;
		private double _minZoom;
		private double _maxZoom;
		private bool _isFontEmbeddingEnabled;
		private bool _appHasOpenDocuments;
		private SignInkWidthModel _selectedInkWidth;

		/// <summary>
		/// Whether the application have opened documents or not.
		/// </summary>
		private bool AppHasOpenDocuments
		{
			get => _appHasOpenDocuments;
			set => SetProperty(ref _appHasOpenDocuments, value);
		}

		/// <summary>
		/// Handles the <see cref="HasOpenedDocumentsEvent" />.
		/// </summary>
		/// <param name="hasOpenedDocuments">Whether the application have opened document or not.</param>
		private void OnHasOpenedDocumentsEvent(bool hasOpenedDocuments)
		{
			AppHasOpenDocuments = hasOpenedDocuments;
		}

		public PdfDocumentMode DefaultPdfDocumentMode
		{
			get => _settingsService.DefaultPdfDocumentMode;
			set
			{
				// The event is tracked before the value is stored, and RaisePropertyChanged fires
				// on every set, even when the value is unchanged.
				Client.TrackEvent("DefaultDocumentModeChanged", "GeneralSettingsView", value.ToString());
				_settingsService.DefaultPdfDocumentMode = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// True only for statuses other than Unlicensed, Lite and Standard, e.g. Evaluation,
		/// Counting or NonCounting. It is computed on each read, so OnLicenseChanged has to raise
		/// its notification.
		/// </summary>
		public bool CanAccessLicenseAwareSettings =>
			_licenseService.LicenceStatus != LicenceStatus.Unlicensed &&
			_licenseService.LicenceStatus != LicenceStatus.Lite &&
			_licenseService.LicenceStatus != LicenceStatus.Standard;


		public string DocumentsSaveLocation
		{
			get => _documentsSaveLocation;
			set
			{
				// The value is tracked and saved on every set, even when SetProperty finds no
				// change.
				Client.TrackEvent("DefaultSaveLocationChanged", "GeneralSettingsView", value);
				SetProperty(ref _documentsSaveLocation, value);
				Settings.Default.DocumentsSaveLocation = value;
				Settings.Default.Save();
			}

		}
		/// <summary>
		/// Read from settings on each access, and no notification is raised for it in this class.
		/// </summary>
		public bool CanSetDocumentsSaveLocation => !Settings.Default.DisableDocumentsSaveLocationSettingUI;

		public List<SignInkWidthModel> SignInkWidths
		{
			get => _signInkWidths;
			set
			{
				// Compares references, so assigning a new list with equal contents still raises a
				// notification.
				if (_signInkWidths != value)
				{
					_signInkWidths = value;
					RaisePropertyChanged();
				}
			}
		}

		public SignInkWidthModel SelectedInkWidth
		{
			get => _selectedInkWidth;
			set
			{
				SetProperty(ref _selectedInkWidth, value);
				// A null selection, e.g. when no width matches the saved InkWidth, updates the
				// binding but keeps the saved width.
				if (value != null)
				{
					Settings.Default.InkWidth = value.Width;
					Settings.Default.Save();
				}
			}
		}

		public bool IsFontEmbeddingEnabled
		{
			get => _isFontEmbeddingEnabled;
			set
			{
				// While documents are open, the field and settings stay unchanged and a dialog
				// tells the user to close the documents first.
				if (AppHasOpenDocuments)
				{
					DisplayPopupHelper.Display("MessageDialogView", new MessageDialogInfo
					{
						Title = Resources.GeneralSettingsTitle,
						Message = Resources.CloseDocsBeforeChangingSetting,
						PrimaryButtonText = Resources.OK,
					});
					return;
				}

				SetProperty(ref _isFontEmbeddingEnabled, value);
				Settings.Default.EmbedFonts = value;
				Settings.Default.Save();
			}
		}

		public bool IsDefaultZoomUsed
		{
			get => _isDefaultZoomUsed;
			set
			{
				// The early return means the tracking event fires only when the value really
				// toggles.
				if (IsDefaultZoomUsed == value) return;
				Client.TrackEvent("DefaultZoomUsageChanged", "GeneralSettingsView", value.ToString());
				SetProperty(ref _isDefaultZoomUsed, value);
				Settings.Default.IsDefaultZoomUsed = value;
				Settings.Default.Save();
			}
		}

		public double DefaultZoom
		{
			get => _defaultZoom;
			set
			{
				SetProperty(ref _defaultZoom, value);
				Settings.Default.DefaultDocumentZoom = value;
				Settings.Default.Save();
			}
		}

		public double MinZoom
		{
			get => _minZoom;
			set => SetProperty(ref _minZoom, value);
		}

		public double MaxZoom
		{
			get => _maxZoom;
			set => SetProperty(ref _maxZoom, value);
		}

		public GeneralTabViewModel(ISignatureSettingsService settingsService, ILicenseService licenseService, IEventAggregator eventAggregator)
		{
			_settingsService = settingsService;
			_licenseService = licenseService;
			// Only the field is set, so the expanded path is shown without being written back.
			// Environment variables such as %USERPROFILE% become real paths.
			_documentsSaveLocation = Environment.ExpandEnvironmentVariables(Settings.Default.DocumentsSaveLocation);
			// Using the setters here writes each value back and saves it once during construction.
			// The font setter is not blocked, because AppHasOpenDocuments is still false before
			// the subscription below.
			IsFontEmbeddingEnabled = Settings.Default.EmbedFonts;
			IsDefaultZoomUsed = Settings.Default.IsDefaultZoomUsed;
			MinZoom = Settings.Default.DefaultMinZoom;
			MaxZoom = Settings.Default.DefaultMaxZoom;
			DefaultZoom = Settings.Default.DefaultDocumentZoom;

			PopulateInkWidths();
			// Uses an exact double comparison against 1.0, 2.5 or 4.0, so any other saved width
			// leaves SelectedInkWidth null.
			SelectedInkWidth = SignInkWidths.FirstOrDefault(x => x.Width == Settings.Default.InkWidth);

			eventAggregator.GetEvent<HasOpenedDocumentsEvent>().Subscribe(OnHasOpenedDocumentsEvent);
			// The request is published after subscribing, so a reply can reach
			// OnHasOpenedDocumentsEvent.
			eventAggregator.GetEvent<RequestHasOpenedDocumentsEvent>().Publish();

			eventAggregator.GetEvent<LicenceChangedEvent>().Subscribe(OnLicenseChanged);
		}

		private void PopulateInkWidths()
		{
			SignInkWidths = new List<SignInkWidthModel>
			{
				new SignInkWidthModel("Thin", 1.0),
				new SignInkWidthModel("Medium", 2.5),
				new SignInkWidthModel("Thick", 4.0)
			};
		}

		private void OnLicenseChanged()
		{
			// Both values are computed from services on read, so these notifications make bindings
			// fetch fresh values after a licence change.
			RaisePropertyChanged(nameof(CanAccessLicenseAwareSettings));
			RaisePropertyChanged(nameof(DefaultPdfDocumentMode));
		}
	}
}
