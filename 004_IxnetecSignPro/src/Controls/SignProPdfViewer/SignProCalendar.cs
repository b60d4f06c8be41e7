using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Patagames.Pdf.Net;
using Ixnetec.SignPro.Helpers;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    /// <summary>
    /// The date picker of a date form field: the picked date is written into the field in the
    /// field's date format, then the popup closes and SelectedDateAction runs.
    /// </summary>
    public class SignProCalendar : Calendar
    {
        private bool _isSettingDate;

        public Popup Popup { get; set; }

        public Action SelectedDateAction { get; set; }

        public PdfField PdfField { get; set; }

        /// <summary>
        /// The field's format in PDF notation (m for month, M for minute).
        /// </summary>
        public string DateFormat { get; set; }

        /// <summary>
        /// The date the calendar opens on; null shows today without a selection.
        /// </summary>
        public DateTime? Date
        {
            get => SelectedDate;
            set
            {
                _isSettingDate = true;
                SelectedDate = value;
                DisplayDate = value ?? DateTime.Today;
                _isSettingDate = false;
            }
        }

        protected override void OnSelectedDatesChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDatesChanged(e);
            if (_isSettingDate || !SelectedDate.HasValue || PdfField == null)
            {
                return;
            }

            PdfiumHelper.SetPdfFieldValue(PdfField, PdfDateTimeHelper.DateTimeToPdfDate(SelectedDate.Value, DateFormat));
            if (Popup != null)
            {
                Popup.IsOpen = false;
            }

            SelectedDateAction?.Invoke();
        }
    }
}
