/*
 * Backs the signature settings tab. Most properties mirror a value in the application Settings,
 * and their setters validate the input, store it in a backing field and write it straight back to
 * Settings with Save. Numeric fields are exposed as strings for text input, parsed as float, and
 * ignored when they cannot be parsed or are out of range. Format, certification level, encryption
 * and document certification go through the signature settings service instead. The constructor
 * loads each stored value through its public setter, and a licence-changed event re-raises the
 * licence-dependent properties.
 */
using Prism;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Ixnetec.SignPro.Enums;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.Services.Licensing;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class ManageSignatureSettingsViewModel : BindableBase
    {
        private readonly ISignatureSettingsService _settingsService;
        private readonly ILicenseService _licenseService;
        private ICommand _changeSignatoryInfoCommand;
        private string _keywordText;
        private string _occurrence;
        private OptionsSignaturesKeywordPosition _keywordPositioning;
        private OptionsSignaturesPositionWith _sigPosition;
        private string _xOffset;
        private string _yOffset;
        private string _defaultSignatureWidth;
        private string _defaultSignatureHeight;
        private string _minSignatureWidth;
        private string _minSignatureHeight;
        private bool isSingatureInfoDisplayed;

        public string DefaultSignatureWidth
        {
            get => _defaultSignatureWidth;
            set
            {
                // Unparsable text or a negative number leaves everything unchanged, while zero is
                // accepted. The field stores the parsed float's ToString, so under a dot-decimal
                // culture "12.50" becomes "12.5", and only a real change is written to
                // DefaultFieldWidth.
                if (!float.TryParse(value, out var defaultSignatureWidth))
                {
                    return;
                }

                if (defaultSignatureWidth < 0)
                {
                    return;
                }

                if (SetProperty(ref _defaultSignatureWidth, defaultSignatureWidth.ToString()))
                {
                    Settings.Default.DefaultFieldWidth = defaultSignatureWidth;
                    Settings.Default.Save();
                }
            }
        }
        public string DefaultSignatureHeight
        {
            get => _defaultSignatureHeight;
            set
            {
                // Same rules as DefaultSignatureWidth, written to DefaultFieldHeight.
                if (!float.TryParse(value, out float defaultSignatureHeight))
                {
                    return;
                }

                if (defaultSignatureHeight < 0)
                {
                    return;
                }

                if (SetProperty(ref _defaultSignatureHeight, defaultSignatureHeight.ToString()))
                {
                    Settings.Default.DefaultFieldHeight = defaultSignatureHeight;
                    Settings.Default.Save();
                }
            }
        }

        public OptionsSignaturesPositionWith SigPosition
        {
            get => _sigPosition;
            set
            {
                
                // Settings keep only a boolean: Mouse maps to true and any other value to false.
                if (SetProperty(ref _sigPosition, value))
                {
                    Settings.Default.SignaturePossitionWithMouse = _sigPosition ==OptionsSignaturesPositionWith.Mouse;
                    Settings.Default.Save();
                }
            }
        }

        public string Keyword
        {
            get => _keywordText;
            set
            {
                // Observed in the case of new users, or if .config file is reset
                if (string.IsNullOrWhiteSpace(value))
                {
                    Settings.Default.KeywordText = Settings.Default.KeywordDefaultKey;
                }
                else
                {
                    Settings.Default.KeywordText = value;
                }

                // The field takes the value actually written to Settings, so a blank entry shows
                // KeywordDefaultKey. Save runs on every set, even when nothing changed.
                SetProperty(ref _keywordText, Settings.Default.KeywordText);
                Settings.Default.Save();
            }
        }
        public string Occurrence
        {
            get => _occurrence;
            set
            {
                // Empty or whitespace input is ignored. Other text is stored as typed and then
                // parsed as an integer, so "2" sets KeywordOccurence to 2.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                if (SetProperty(ref _occurrence, value))
                {
                    Settings.Default.KeywordOccurence = int.Parse(_occurrence);
                    Settings.Default.Save();
                }
            }

        }
        public OptionsSignaturesKeywordPosition KeywordPositioning
        {
            get => _keywordPositioning;
            set
            {
                
                if (SetProperty(ref _keywordPositioning, value))
                {
                    // Above maps to true and any other position to false.
                    Settings.Default.KeywordOffsetAbove =_keywordPositioning == OptionsSignaturesKeywordPosition.Above;
                    Settings.Default.Save();
                }
            }
        }
        public string XOffset
        {
            get => _xOffset;
            set
            {
                if (!float.TryParse(value, out float xOffset))
                {
                    return;
                }

                // Unlike the size properties, this stores the raw text, so "1.0" stays "1.0" while
                // KeywordHorizontalOffset gets 1. Negative offsets are accepted.
                if (SetProperty(ref _xOffset, value))
                {
                    Settings.Default.KeywordHorizontalOffset = xOffset;
                    Settings.Default.Save();
                }
            }
        }
        public string YOffset
        {
            get => _yOffset;
            set
            {
                if (!float.TryParse(value, out float yOffset))
                {
                    return;
                }

                // Same as XOffset, written to KeywordVerticalOffset.
                if (SetProperty(ref _yOffset, value))
                {
                    Settings.Default.KeywordVerticalOffset = yOffset;
                    Settings.Default.Save();
                }
            }
        }
        public bool IsSignatureInformationDisplayed
        {
            get => isSingatureInfoDisplayed;
            set
            {
                if (SetProperty(ref isSingatureInfoDisplayed, value))
                {
                    Settings.Default.IsSignatureInformationDisplayed = value;
                    Settings.Default.Save();
                }
            }
        }
        public List<SignatureFormatViewModel> SignatureFormats { get; }

        public SignatureFormatViewModel SignatureFormat
        {
            // The getter returns the entry whose format equals Settings.Default.SignatureFormat,
            // or null when the stored format is not one of the four listed. The setter
            // dereferences value, so it expects a non-null selection.
            get => SignatureFormats.SingleOrDefault(f => f.SignatureFormat == Settings.Default.SignatureFormat);
            set
            {
                Client.TrackEvent("DefaultSignatureTypeChanged", "ManageSignatureSettingsView", value.ToString());
                _settingsService.SignatureFormat = value.SignatureFormat;
                RaisePropertyChanged(nameof(SignatureFormat));
            }
        }

        public CertificationLevelViewModel[] CertificationLevels { get; }

        public CertificationLevelViewModel CertificationLevel
        {
            // Matched against CurrentCertificationLevel; None is left out of the list, so a stored
            // None yields null.
            get => CertificationLevels.SingleOrDefault(c => c.CertificationLevel == Settings.Default.CurrentCertificationLevel);
            set
            {
                Client.TrackEvent("DocumentCertificationLevelChanged", "ManageSignatureSettingsView", value.ToString());
                _settingsService.CurrentCertificationLevel = value.CertificationLevel;
                RaisePropertyChanged(nameof(CertificationLevel));
            }
        }

        public bool IsEncryptionActive
        {
            // Reads and writes straight through the service, without a local field.
            get => _settingsService.IsEncryptionEnabled;
            set
            {
                Client.TrackEvent("EncryptionSettingChanged", "ManageSignatureSettingsView", value.ToString());
                _settingsService.IsEncryptionEnabled = value;
                RaisePropertyChanged(nameof(IsEncryptionActive));
            }
        }

        public bool CanUseEncryption => !Settings.Default.DisableEncryptionCertificateSettingsUI;

        public bool IsUsingDefaultSignatorySettings
        {
            // This is the inverse of IsUsingCustomSignatorySettings. Setting it to true first runs
            // the signatory prompt and stops without saving if the prompt is cancelled; false is
            // applied without a prompt.
            get => !Settings.Default.IsUsingCustomSignatorySettings;
            set
            {
                if (value && !PromptUserToChangeSignatorySettings())
                {
                    return;
                }

                Client.TrackEvent("SignatoryDataSettingsChanged", "ManageSignatureSettingsView", value.ToString());                
                Settings.Default.IsUsingCustomSignatorySettings = !value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(IsUsingDefaultSignatorySettings));
            }
        }

        public bool IsDocumentCertificationActive
        {
            get => _settingsService.IsDocumentCertificationActive;
            set
            {
                Client.TrackEvent("DocumentCertificationStatusChanged", "ManageSignatureSettingsView", value.ToString());
                _settingsService.IsDocumentCertificationActive = value;
            }
        }

        public bool CanAccessLicenseAwareSettings
        {
            get
            {
                // False whenever the format UI is disabled by setting. Otherwise it is true for
                // any licence status except Inactive, Deactivated and Expired, and
                // OnLicenseChanged re-raises it.
                if (Settings.Default.DisableSignatureFormatSettingsUI)
                {
                    return false;
                }

                return _licenseService.LicenceStatus != LicenceStatus.Inactive && 
                       _licenseService.LicenceStatus != LicenceStatus.Deactivated && 
                       _licenseService.LicenceStatus != LicenceStatus.Expired;
            }
        }

        public ICommand ChangeSignatoryInfoCommand
        {
            get => _changeSignatoryInfoCommand;
            set => _changeSignatoryInfoCommand = value;
        }

        public string DefaultEncryptionCertificatePath
        {
            get => _settingsService.DefaultEncryptionCertificatePath;
            set => _settingsService.DefaultEncryptionCertificatePath = value;
        }

        public string MinSignatureWidth
        {
            get => _minSignatureWidth;
            set
            {
                // Stricter than the default size: zero is rejected as well, so the stored minimum
                // is always positive.
                if (!float.TryParse(value, out float value1))
                {
                    return;
                }

                if (value1 <= 0)
                {
                    return;
                }

                if (SetProperty(ref _minSignatureWidth, value1.ToString()))
                {
                    Settings.Default.MinSignatureWidth = value1;
                    Settings.Default.Save();
                }
            }
        }

        public string MinSignatureHeight
        {
            get => _minSignatureHeight;
            set
            {
                // Same rules as MinSignatureWidth, written to MinSignatureHeight.
                if (!float.TryParse(value, out float value1))
                {
                    return;
                }

                if (value1 <= 0)
                {
                    return;
                }

                if (SetProperty(ref _minSignatureHeight, value1.ToString()))
                {
                    Settings.Default.MinSignatureHeight = value1;
                    Settings.Default.Save();
                }
            }
        }

        public bool CanChangeSignatureMinSize => !Settings.Default.DisableSignatureMinimumSizeUI;

        public bool CanChangeIsSignatureInformationDisplayed => !Settings.Default.DisableIsSignatureInformationDisplayedUI;

        public ManageSignatureSettingsViewModel(ISignatureSettingsService settingsService, ILicenseService licenseService, IEventAggregator eventAggregator)
        {
            _settingsService = settingsService;
            _licenseService = licenseService;

            // Each assignment below goes through the public setter, so the loaded settings pass
            // the same parsing, normalising and saving rules. For example, a blank stored keyword
            // is replaced with KeywordDefaultKey and saved.
            SigPosition = Settings.Default.SignaturePossitionWithMouse ? OptionsSignaturesPositionWith.Mouse : OptionsSignaturesPositionWith.Cursor;

            Keyword = Settings.Default.KeywordText;
            Occurrence = Settings.Default.KeywordOccurence.ToString();

            KeywordPositioning = Settings.Default.KeywordOffsetAbove ? OptionsSignaturesKeywordPosition.Above : OptionsSignaturesKeywordPosition.Below;
            XOffset = Settings.Default.KeywordHorizontalOffset.ToString();

            YOffset = Settings.Default.KeywordVerticalOffset.ToString();

            DefaultSignatureWidth = Settings.Default.DefaultFieldWidth.ToString();
            DefaultSignatureHeight = Settings.Default.DefaultFieldHeight.ToString();
            IsSignatureInformationDisplayed = Settings.Default.IsSignatureInformationDisplayed;

            MinSignatureHeight = Settings.Default.MinSignatureHeight.ToString();
            MinSignatureWidth = Settings.Default.MinSignatureWidth.ToString();

            // The capture formats only: the enum also holds container formats and aliases.
            SignatureFormats = new[] { Ixnetec.SignPro.Models.Enums.SignatureFormat.FreeStyle, Ixnetec.SignPro.Models.Enums.SignatureFormat.ISOdefault,
                Ixnetec.SignPro.Models.Enums.SignatureFormat.ISOevolved2014, Ixnetec.SignPro.Models.Enums.SignatureFormat.ISOevolved2021 }
                .Select(e => new SignatureFormatViewModel(e)).ToList();

            // Every CertificationLevel except None is offered. Enum.GetValues returns them sorted
            // by underlying value, and the Reverse below puts the highest value first.
            List<CertificationLevelViewModel> certificationLevels = new List<CertificationLevelViewModel>();
            foreach (CertificationLevel certificationLevel in Enum.GetValues(typeof(CertificationLevel)))
            {
                if (certificationLevel != Ixnetec.SignPro.Models.Enums.CertificationLevel.None)
                {
                    certificationLevels.Add(new CertificationLevelViewModel(certificationLevel));
                }
            }

            certificationLevels.Reverse();
            CertificationLevels = certificationLevels.ToArray();

            ChangeSignatoryInfoCommand = new DelegateCommand(TryChangeSignatorySettings);

            // Licence changes refresh the licence-dependent bindings through OnLicenseChanged.
            eventAggregator.GetEvent<LicenceChangedEvent>().Subscribe(OnLicenseChanged);
        }

        private void TryChangeSignatorySettings()
        {
            // The prompt's result is discarded here, whereas IsUsingDefaultSignatorySettings uses
            // it to decide whether to continue.
            PromptUserToChangeSignatorySettings();
        }

        /// <summary>
        /// Displays new modal window, where user can alter its name, initials, etc.
        ///
        /// <para>Defaults settings are replaced with user configured values.</para>
        /// </summary>
        /// <returns>True if user had submitted changes. False if user haven't made any changes.</returns>
        private bool PromptUserToChangeSignatorySettings()
        {
            SignatureInfoSettings settings = PromptForSignatureInfo();
            if (settings != null)
            {
                Settings.Default.SignatureInfoSettings = settings;
                Settings.Default.Save();
                return true;
            }

            return false;
        }

        private static SignatureInfoSettings PromptForSignatureInfo()
        {
            // Opens SignatoryInfoView seeded with the current SignatureInfoSettings; a null result
            // is treated as no change.
            SignatureInfoSettings newInfo = DisplayPopupHelper.DisplayForResult<SignatureInfoSettings>("SignatoryInfoView", Settings.Default.SignatureInfoSettings, true);
            return newInfo;
        }

        private void OnLicenseChanged()
        {
            // Only notifications are raised here, and each property recomputes its value from
            // Settings, the service or the licence status when it is read next.
            RaisePropertyChanged(nameof(CanAccessLicenseAwareSettings));
            RaisePropertyChanged(nameof(IsEncryptionActive));
            RaisePropertyChanged(nameof(SignatureFormat));
            RaisePropertyChanged(nameof(CanUseEncryption));
        }
    }
}
