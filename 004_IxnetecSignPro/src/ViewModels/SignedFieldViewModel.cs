/*
 * Exposes a signed signature field's model to views as read-only properties. Each one reads the
 * wrapped SignedFieldModel when accessed, so nothing is cached here and model changes appear on
 * the next read.
 */
using System;
using System.Windows;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.ViewModels
{
    public class SignedFieldViewModel : SignatureFieldViewModelBase, ISignedFieldInfo
    {
        public SignedFieldModel SignedFieldModel { get; }

        public override string FieldName => SignedFieldModel.FieldName;

        public override int PageIndex => SignedFieldModel.Page;

        public override Rect Rect => SignedFieldModel.Rect;

        public override String SignatoryName => SignedFieldModel.Name;

        public override String Reason => SignedFieldModel.Reason;

        public String Contact => SignedFieldModel.Contact;

        public String Location => SignedFieldModel.Location;

        /// <summary>
        /// Converted from the model's Time value on every read rather than once at construction.
        /// </summary>
        public DateTime SigningTime => PdfDateTimeHelper.ParseDateTime(SignedFieldModel.Time);

        public String DigitalId => SignedFieldModel.DigitalId;

        public Boolean IsValid => SignedFieldModel.IsValid;

        public bool HasUpdates => SignedFieldModel.HasUpdates;

        public SignedFieldViewModel(SignedFieldModel model)
        {
            SignedFieldModel = model;
        }
    }
}
