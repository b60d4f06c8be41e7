/*
 * Immutable event data naming the unsigned field for which signing was requested, set once by the
 * constructor.
 */
using System;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class SigningInFieldRequestedEventArgs : EventArgs
    {
        public SigningInFieldRequestedEventArgs(IUnsignedFieldInfo fieldToSign)
        {
            FieldToSign = fieldToSign;
        }

        public IUnsignedFieldInfo FieldToSign { get; }
    }
}
