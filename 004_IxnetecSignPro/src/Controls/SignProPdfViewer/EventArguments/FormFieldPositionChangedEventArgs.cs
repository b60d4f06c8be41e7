/*
 * Immutable event data pairing a form field with its new rectangle; the constructor sets both
 * values and nothing can change them afterward.
 */
using System;
using System.Windows;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class FormFieldPositionChangedEventArgs : EventArgs
    {
        public FormFieldPositionChangedEventArgs(IFormFieldInfo formField, Rect newPosition)
        {
            NewPosition = newPosition;
            FormField = formField;
        }

        public IFormFieldInfo FormField { get; }
        public Rect NewPosition { get; } 
    }
}
