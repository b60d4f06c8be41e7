/*
 * Wraps a CertificateModel for binding: the name and expiration date are read through to the
 * model, and it adds an IsDefault flag that raises change notification when set.
 */
using System;
using System.Resources;
using Prism.Mvvm;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
    public class CertificateViewModel : BindableBase
    {
        private static CertificateViewModel _defaultInstance;

        private readonly CertificateModel _model;
        private bool _isDefault;

        public CertificateViewModel(CertificateModel model)
        {
            _model = model;
        }
        
        public CertificateModel Model => _model;

        public DateTime ExpirationDate => _model.ExpirationDate;

        public string Name => _model.Name;

        /// <summary>
        /// IsDefault is held only in this view model, not in the model, and SetProperty raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                SetProperty(ref _isDefault, value);
            }
        }
    }
}
