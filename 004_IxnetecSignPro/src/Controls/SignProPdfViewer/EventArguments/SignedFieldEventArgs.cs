/*
 * Immutable event data carrying the signed field the event concerns, set once by the constructor.
 */
using System;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class SignedFieldEventArgs : EventArgs
    {
        public SignedFieldEventArgs(ISignedFieldInfo signedField)
        {
            SignedField = signedField;
        }

        public ISignedFieldInfo SignedField { get; }
    }
}
