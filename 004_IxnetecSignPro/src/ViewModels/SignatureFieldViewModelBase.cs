/*
 * Shared read-only shape of signature fields, so signed and unsigned fields can be listed and
 * placed by page and rectangle alike.
 */
using Prism.Mvvm;
using System.Windows;

namespace Ixnetec.SignPro.ViewModels
{
    public abstract class SignatureFieldViewModelBase : BindableBase
    {
        public abstract string FieldName { get; }

        public abstract int PageIndex { get; }

        public abstract Rect Rect { get; }

        public abstract string SignatoryName { get; }

        public abstract string Reason { get; }
    }
}
