/*
 * Presents an unsigned signature field's model as read-only properties for the signing views. Each
 * property reads the wrapped UnsignedFieldModel on access, and several are renamed, such as
 * Revisable to IsRevisable and IsInitials to IsForInitials.
 */
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;
using Ixnetec.SignPro.Models.Enums;
using System;
using System.Windows;

namespace Ixnetec.SignPro.ViewModels
{
    public class UnsignedFieldViewModel : SignatureFieldViewModelBase, IUnsignedFieldInfo
    {
        public override String SignatoryName => UnsignedFieldModel.Name;

        public override String Reason => UnsignedFieldModel.Reason;

        public override string FieldName => UnsignedFieldModel.FieldName;

        public override int PageIndex => UnsignedFieldModel.Page;

        public override Rect Rect => UnsignedFieldModel.Rect;

        public Boolean IsRevisable => UnsignedFieldModel.Revisable;

        public Boolean HasAppearance => UnsignedFieldModel.HasAppearance;

        public Boolean IsForInitials => UnsignedFieldModel.IsInitials;

        public Boolean IsRequired => UnsignedFieldModel.Required;

        public SignatureFormat? SignatureFormat => UnsignedFieldModel.Format;

        public Boolean IsBiometric => UnsignedFieldModel.Biometric;

        public UnsignedFieldModel UnsignedFieldModel { get; }

        /// <summary>
        /// DeviceSelectionMode and DefaultDevice are implemented explicitly, so they can only be
        /// reached through an IUnsignedFieldInfo reference, not through this class's type.
        /// </summary>
        SignatureDeviceSelectionMode? IUnsignedFieldInfo.DeviceSelectionMode => UnsignedFieldModel.DeviceSelectionMode;

        String IUnsignedFieldInfo.DefaultDevice => UnsignedFieldModel.DefaultDevice;

        public UnsignedFieldViewModel(UnsignedFieldModel model)
        {
            UnsignedFieldModel = model;
        }
    }
}
