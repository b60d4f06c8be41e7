/*
 * Backs a dialog that collects a key name, certificate subject fields, an optional password pair
 * and a store-import flag. SaveCommand is enabled only while KeyName and FullName are non-empty
 * and the two passwords are either both empty or equal. The setters that feed that test call
 * RaiseCanExecuteChanged, so the button refreshes as the user types. Save publishes this instance
 * on DialogResultAvailableEvent and Cancel publishes null, so the listener tells them apart by the
 * null payload and reads the field values from the published object.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Input;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class CreateCertificateViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private string _fullName;
        private CertificateValidity _validityPeriod;
        private string _department;
        private string _location;
        private SecureString _password;
        private string _country;
        private string _organization;
        private string _stateProvince;
        private string _keyName;
        private SecureString _confirmPassword;
        private bool _shouldImportToCertificateStore;

        public DelegateCommand SaveCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public CreateCertificateViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // CanSave is re-queried only when a setter calls RaiseCanExecuteChanged, so any new
            // property that affects the check must do the same.
            SaveCommand = new DelegateCommand(Save, CanSave);
            CancelCommand = new DelegateCommand(Cancel);
            // The screen view is recorded once, when the view model is constructed.
            AutoMeasurement.Client.TrackScreenView("CreateCertificateView");
        }

        /// <summary>
        /// Example: KeyName "k", FullName "n" and both passwords empty gives true. The same fields
        /// with Password "ab" and ConfirmPassword "a" give false, because neither password branch
        /// holds.
        /// </summary>
        private bool CanSave()
        {
            return !string.IsNullOrEmpty(_keyName) && !string.IsNullOrEmpty(_fullName) 
                                               && (NoPasswordEntered() || PasswordsMatch());
        }

        private bool NoPasswordEntered()
        {
            // A null SecureString and a zero-length one both count as empty. If only one field
            // holds text, this returns false and the match check decides.
            return (_password == null || _password.Length == 0) && (_confirmPassword == null || _confirmPassword.Length == 0);
        }

        private bool PasswordsMatch()
        { 
            return IsEqual(_password, _confirmPassword);
        }

        /// <summary>
        /// Two nulls give false here, but CanSave never reaches this in that case because
        /// NoPasswordEntered accepts it first. The length test runs before any unmanaged copies are
        /// made.
        /// </summary>
        public static bool IsEqual(SecureString ss1, SecureString ss2)
        {
            if (ss1 == null || ss2 == null)
            {
                return false;
            }

            if (ss1.Length != ss2.Length)
            {
                return false;
            }

            var ssStr1 = Marshal.SecureStringToBSTR(ss1);
            var ssStr2 = Marshal.SecureStringToBSTR(ss2);

            // The result is taken before ZeroFreeBSTR zeroes and frees both unmanaged copies, so
            // neither pointer is used after release.
            bool areEqual = IsEqual(ssStr1, ssStr2);

            Marshal.ZeroFreeBSTR(ssStr2);
            Marshal.ZeroFreeBSTR(ssStr1);

            return areEqual;
        }

        private static bool IsEqual(System.IntPtr bstr1, System.IntPtr bstr2)
        {
            // A BSTR stores its byte length, without the terminator, in the four bytes before the
            // pointer. "ab" therefore reads as 4, since each UTF-16 character is two bytes.
            int length1 = Marshal.ReadInt32(bstr1, -4);
            int length2 = Marshal.ReadInt32(bstr2, -4);

            if (length1 != length2)
            {
                return false;
            }

            int differences = 0;
            for (int x = 0; x < length1; ++x)
            {
                byte b1 = Marshal.ReadByte(bstr1, x);
                byte b2 = Marshal.ReadByte(bstr2, x);
                // XOR-ing every pair and OR-ing the results reads all bytes wherever a mismatch
                // lies. Any differing bit leaves differences non-zero.
                differences |= b1 ^ b2;
            }

            return differences == 0;
        }

        private void Cancel()
        {
            // A null payload is how listeners recognise that the dialog was dismissed without a
            // result.
            _eventAggregator.GetEvent<DialogResultAvailableEvent>().Publish(null);
        }

        private void Save()
        {
            // The published object is the view model itself, so the receiver reads the certificate
            // fields directly from it.
            _eventAggregator.GetEvent<DialogResultAvailableEvent>().Publish(this);
        }

        public SecureString ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                _confirmPassword = value;
                RaisePropertyChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string KeyName
        {
            get => _keyName;
            set
            {
                _keyName = value;
                RaisePropertyChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                RaisePropertyChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// ValidityPeriod and the other subject fields below do not affect CanSave, so their
        /// setters skip RaiseCanExecuteChanged.
        /// </summary>
        public CertificateValidity ValidityPeriod
        {
            get => _validityPeriod;
            set
            {
                _validityPeriod = value;
                RaisePropertyChanged();
            }
        }

        public string Department
        {
            get => _department;
            set
            {
                _department = value;
                RaisePropertyChanged();
            }
        }

        public string Location
        {
            get => _location;
            set
            {
                _location = value;
                RaisePropertyChanged();
            }
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                RaisePropertyChanged();
            }
        }

        public string Organization
        {
            get => _organization;
            set
            {
                _organization = value;
                RaisePropertyChanged();
            }
        }

        public string StateProvince
        {
            get => _stateProvince;
            set
            {
                _stateProvince = value;
                RaisePropertyChanged();
            }
        }

        public bool ShouldImportToCertificateStore
        {
            get => _shouldImportToCertificateStore;
            set
            {
                _shouldImportToCertificateStore = value;
                RaisePropertyChanged();
            }
        }
    }
}
