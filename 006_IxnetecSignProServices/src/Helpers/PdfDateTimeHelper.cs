/*
 * Converts between PDF date strings and .NET DateTime values; a PDF date is "D:" followed by year,
 * month, day, hour, minute and second, then 'Z' or a signed hh'mm' offset. It also swaps the month
 * and minute letters in date format patterns. ParseDateTime shifts an offset date to UTC.
 * PdfDateTimeStringToHumanReadableString uses it and then shows the string's own clock time with
 * its offset. DateTimeToPdfString writes the layout ParseDateTime reads.
 */
using System;
using System.Globalization;

namespace Ixnetec.SignPro.Services.Helpers
{
    class PdfDateTimeHelper
    {
        /// <summary>
        /// Reads fixed positions: year 2-5, month 6-7, day 8-9, hour 10-11, minute 12-13, second
        /// 14-15, sign 16, offset hours 17-18 and offset minutes 20-21, with the apostrophe at 19
        /// skipped. Each group is read only when the string is long enough: 10 characters for the
        /// date, 16 for the time and 22 for the offset. Other strings go to DateTime.Parse with the
        /// invariant culture. Every failure is rethrown as an Exception wrapping the original.
        /// </summary>
        internal static DateTime ParseDateTime(string date)
        {
            DateTime dt = DateTime.MinValue;
            try
            {
                if (date.StartsWith("D:"))
                {
                    //this is a PDF datetime, parse as per PDF format
                    var length = date.Length;
                    int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0, hourOffset = 0, minuteOffset = 0;
                    char timeZonePositiveOrNegativeOrZulu = 'Z'; // default to Zulu, this means no timezone is available
                    
                    if (length >= 10) //yyyymmdd at least
                    {
                        year = Int32.Parse(date.Substring(2, 4));
                        month = Int32.Parse(date.Substring(6, 2));
                        day = Int32.Parse(date.Substring(8, 2));

                        if (length >= 16) //yyyymmddhhmmss
                        {
                            hour = Int32.Parse(date.Substring(10, 2));
                            minute = Int32.Parse(date.Substring(12, 2));
                            second = Int32.Parse(date.Substring(14, 2));

                            if (length >= 22) // Thh'mm
                            {
                                timeZonePositiveOrNegativeOrZulu = date[16];
                                if (timeZonePositiveOrNegativeOrZulu != 'Z')
                                {
                                    hourOffset = Int32.Parse(date.Substring(17, 2));
                                    minuteOffset = Int32.Parse(date.Substring(20, 2));
                                }
                                // standard allows for 4 and 1 character values too but this is less standard
                            }
                        }
                    }

                    // Only the month is clamped into 1..12. An out-of-range year, day or hour
                    // makes the DateTime constructor throw, and so does the year 0 left when the
                    // string is shorter than 10 characters.
                    month = Math.Min(Math.Max(month, 1), 12); // 1..12

                    dt = new DateTime(year, month, day, hour, minute, second);
                    // Any sign other than 'Z' or '-' is treated as positive. For example, 14:30:00
                    // with "+05'30" becomes 09:00:00, and with "-05'30" it becomes 20:00:00.
                    if (timeZonePositiveOrNegativeOrZulu != 'Z')
                    {
                        var offset = new TimeSpan(hourOffset, minuteOffset, 0);

                        if (timeZonePositiveOrNegativeOrZulu == '-')
                        {
                            // -ve timezones are earlier than UTC, so ADD the offset
                            dt = dt.Add(offset);
                        }
                        else
                        {
                            // +ve timezones are later than UTC, so SUBTRACT the offset
                            dt = dt.Subtract(offset);
                        }
                    }

                    DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                }
                else
                {
                    //attempt to parse using regular methods
                    dt = DateTime.Parse(date, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error parsing PDF Datetime", e);
            }
            return dt;
        }

        /// <summary>
        /// Returns "" for null or empty input and the input unchanged if parsing fails. Otherwise
        /// the UTC value from ParseDateTime is moved back by the stored offset, restoring the clock
        /// time written in the string, and the offset is appended. For example, 14:30:00 with
        /// "+05'30" parses to 09:00:00 and is shown as 14:30:00 followed by "(UTC+05:30:00)".
        /// Strings with 'Z' or no offset are formatted with the invariant culture; offset ones use
        /// the current culture.
        /// </summary>
        internal static string PdfDateTimeStringToHumanReadableString(string pdfDateTime)
        {
            if (string.IsNullOrEmpty(pdfDateTime))
            {
                return string.Empty;
            }

            string readableDateTime;
            try
            {
                DateTime parsedDateTime = ParseDateTime(pdfDateTime);
                readableDateTime = parsedDateTime.ToString(CultureInfo.InvariantCulture);

                if (pdfDateTime.Length > 16)
                {
                    char timeZonePositiveOrNegativeOrZulu = pdfDateTime[16];
                    if (timeZonePositiveOrNegativeOrZulu == 'Z') // Zulu means we are already UTC so no need to adjust anything
                    {
                        return readableDateTime;
                    }

                    // This needs at least 22 characters. A shorter string with a non-'Z' character
                    // at position 16 throws here, and the raw input is returned.
                    int hourOffset = Int32.Parse(pdfDateTime.Substring(17, 2));
                    int minuteOffset = Int32.Parse(pdfDateTime.Substring(20, 2));
                    var offset = new TimeSpan(hourOffset, minuteOffset, 0);

                    if (timeZonePositiveOrNegativeOrZulu == '-')
                    {
                        // -ve timezones are earlier than UTC, so SUBTRACT the offset
                        parsedDateTime = parsedDateTime.Subtract(offset);
                        readableDateTime = $"{parsedDateTime} (UTC-{offset})";
                    }
                    else
                    {
                        // +ve timezones are later than UTC, so ADD the offset
                        parsedDateTime = parsedDateTime.Add(offset);
                        readableDateTime = $"{parsedDateTime} (UTC+{offset})";
                    }
                }
            }
            catch (Exception)
            {
                // Fallback to returning the PDF date as a string if it fails to parse
                readableDateTime = pdfDateTime;
            }

            return readableDateTime;
        }

        /// <summary>
        /// "zzz" gives the local time zone's offset, such as "+05:30". The ':' becomes an
        /// apostrophe and a closing one is appended, giving "+05'30'" after the seconds. The date
        /// and time digits are taken from dateTime as given, with no conversion.
        /// </summary>
        internal static string DateTimeToPdfString(DateTime dateTime)
        {
            return
                $"D:{dateTime:yyyyMMddHHmmss}{dateTime.ToString("zzz").Replace(':', '\'')}'";

        }

        /// <summary>
        /// Swaps 'm' and 'M' one character at a time and keeps everything else, so "dd/mm/yyyy
        /// HH:MM" becomes "dd/MM/yyyy HH:mm". Applying it twice gives back the input.
        /// </summary>
        internal static string ConvertPdfDateFormat(string pdfDateFormat)
        {
            var array = new char[pdfDateFormat.Length];
            for (var i = 0; i < pdfDateFormat.Length; ++i)
            {
                if (pdfDateFormat[i] == 'm')
                {
                    array[i] = 'M';
                }
                else if (pdfDateFormat[i] == 'M')
                {
                    array[i] = 'm';
                }
                else
                {
                    array[i] = pdfDateFormat[i];
                }
            }

            return new string(array);
        }
    }
}
