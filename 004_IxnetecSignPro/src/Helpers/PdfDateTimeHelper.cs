/*
 * Converts between DateTime values and PDF date strings along two paths. ParseDateTime and
 * DateTimeToPdfString handle the fixed D:YYYYMMDDHHmmSS form with a zone suffix. PdfDateToDateTime
 * and DateTimeToPdfDate handle a caller-given pattern through a PdfDateParser created anew on each
 * call, whose properties hold the parts for that one conversion.
 * PdfDateTimeStringToHumanReadableString builds on ParseDateTime to show the value in its written
 * offset.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Ixnetec.SignPro.Helpers
{
    public static class PdfDateTimeHelper
    {
        public static DateTime PdfDateToDateTime(string pdfDate, string pdfFormat)
        {
            PdfDateParser pdfDateParser = new PdfDateParser();
            return pdfDateParser.ConvertPdfDateToDateTime(pdfDate, pdfFormat);
        }

        public static string DateTimeToPdfDate(DateTime date, string pdfFormat)
        {
            PdfDateParser pdfDateParser = new PdfDateParser();
            return pdfDateParser.ConvertDateTimeToPdfDate(date, pdfFormat);
        }


        /// <summary>
        /// Expects D:, then year, month and day at offsets 2, 6 and 8, time at 10 to 15, the zone
        /// sign at 16, and offset hours and minutes at 17 and 20 with one separator at 19; shorter
        /// strings drop the later parts. Any failure, including null input, returns
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime ParseDateTime(string date)
        {
            DateTime retval = DateTime.MinValue;
            try
            {
                if (date.StartsWith("D:"))
                {
                    int length = date.Length;
                    int year = 0;
                    int month = 0;
                    int day = 0;
                    int hour = 0;
                    int minute = 0;
                    int second = 0;

                    int offsetHour = 0;
                    int offsetMinute = 0;

                    char timezoneChar = 'Z';

                    // Below 10 characters, year, month and day stay 0. The month is clamped to 1,
                    // but day 0 makes the constructor throw, so the result is MinValue.
                    if (length >= 10)
                    {
                        year = int.Parse(date.Substring(length: 4, startIndex: 2));
                        month = int.Parse(date.Substring(startIndex: 6, length: 2));
                        day = int.Parse(date.Substring(startIndex: 8, length: 2));

                        if (length >= 16)
                        {
                            hour = int.Parse(date.Substring(startIndex: 10, length: 2));
                            minute = int.Parse(date.Substring(startIndex: 12, length: 2));
                            second = int.Parse(date.Substring(startIndex: 14, length: 2));
                            // The offset is read only when at least 22 characters are present,
                            // that is, up to and including the offset minutes.
                            if (length >= 22)
                            {
                                timezoneChar = date[16];

                                if (timezoneChar != 'Z')
                                {
                                    offsetHour = int.Parse(date.Substring(startIndex: 17, length: 2));
                                    offsetMinute = int.Parse(date.Substring(startIndex: 20, length: 2));
                                }
                            }
                        }
                    }

                    // Only the month is clamped into 1 to 12; an out-of-range day or hour still
                    // throws and yields MinValue.
                    month = Math.Min(Math.Max(month, 1), 12);

                    retval = new DateTime(year, month, day, hour, minute, second);
                    // The offset is removed to get UTC: a local 10:15:00 with +02'00' becomes
                    // 08:15:00, and with -02'00' it becomes 12:15:00.
                    if (timezoneChar != 'Z')
                    {
                        TimeSpan timeSpan = new TimeSpan(offsetHour, offsetMinute, 0);
                        if (timezoneChar == '-')
                        {
                            retval = retval.Add(timeSpan);
                        }
                        else
                        {
                            retval = retval.Subtract(timeSpan);
                        }
                    }

                    // The result is marked as UTC, also for Z and for strings that carry no zone.
                    retval = DateTime.SpecifyKind(retval, DateTimeKind.Utc);
                }
                else
                {
                    // Strings without the D: prefix are parsed with the invariant culture, and the
                    // kind comes from the parsed text rather than being forced to UTC.
                    retval = DateTime.Parse(date, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
            }

            return retval;
        }

        public static string PdfDateTimeStringToHumanReadableString(string pdfDateTime)
        {
            if (string.IsNullOrEmpty(pdfDateTime))
            {
                return string.Empty;
            }

            string retval;
            try
            {
                // Starts from the UTC value and, when a sign and offset sit at 16 to 21,
                // re-applies the offset so the time shows as written. For example, 08:15:00 UTC
                // with +02'00' prints 10:15:00 followed by (UTC+02:00:00).
                DateTime time = ParseDateTime(pdfDateTime);
                retval = time.ToString(CultureInfo.InvariantCulture);
                // A Z at position 16, or a string of 16 characters or fewer, keeps the plain
                // invariant UTC text.
                if (pdfDateTime.Length > 16)
                {
                    char timezoneChar = pdfDateTime[16];

                    if (timezoneChar != 'Z')
                    {
                        int offsetHour = int.Parse(pdfDateTime.Substring(startIndex: 17, length: 2));
                        int offsetMinute = int.Parse(pdfDateTime.Substring(startIndex: 20, length: 2));
                        TimeSpan timeSpan = new TimeSpan(offsetHour, offsetMinute, 0);
                        if (timezoneChar == '-')
                        {
                            time = time.Subtract(timeSpan);
                            // String.Format renders the time with the current culture, unlike the
                            // invariant text used when no offset is present.
                            retval = string.Format("{0} (UTC-{1})", time, timeSpan);
                        }
                        else
                        {
                            time = time.Add(timeSpan);
                            retval = string.Format("{0} (UTC+{1})", time, timeSpan);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure while reading the offset returns the input unchanged. A failure inside
                // ParseDateTime doesn't reach here, because that method returns MinValue instead
                // of throwing.
                retval = pdfDateTime;
            }

            return retval;
        }

        public static string DateTimeToPdfString(DateTime dateTime)
        {
            // The offset comes from the zzz specifier with ':' replaced by an apostrophe, plus a
            // closing apostrophe, so +02:00 becomes +02'00'.
            return string.Format("D:{0:yyyyMMddHHmmss}{1}'", dateTime, dateTime.ToString("zzz").Replace(':', '\''));
        }

        private class PdfDateParser
        {
            /// <summary>
            /// Each of these characters becomes '/' in both date and format before splitting, so
            /// spaces also split the time and AM/PM into their own parts.
            /// </summary>
            private readonly char[] separators = { '-', ' ', ';', '\\', '.' };
            private const char DefaultSeparator = '/';
            private const string Am = "AM";
            private const string Pm = "PM";
            private const char HoursMinutesSeparator = ':';
            private const char DayToken = 'd';
            private const string MonthToken = "M";
            private const string YearToken = "yy";

            private int Day { get; set; }
            private int Month { get; set; }
            private int Year { get; set; }
            private int Hours { get; set; }
            private int Minutes { get; set; }
            private string AmPm { get; set; }
            private string Time { get; set; }
            private string Date { get; set; }
            private string Format { get; set; }
            private char Separator { get; set; }

            /// <summary>
            /// Splits the normalized format and date on Separator and pairs them by position. Each
            /// part is tested as day, then month, then year, then time, and the first match wins.
            /// The two part counts must be equal, otherwise an ArgumentException escapes to the
            /// caller.
            /// </summary>
            private void CreateParts()
            {
                string strFormat = Format.Replace(",", string.Empty);
                string strDate = Date.Replace(",", string.Empty);

                string[] dateFormat = strFormat.Split(Separator);
                string[] dates = strDate.Split(Separator);

                if (dateFormat.Length != dates.Length)
                {
                    throw new ArgumentException("Mismatch between date and format");
                }

                for (int i = 0; i < dateFormat.Length; i++)
                {
                    string partFormat = dateFormat[i];
                    string part = dates[i];

                    if (TryGetPartDay(partFormat, part, out int dayNumValue))
                    {
                        Day = dayNumValue;
                    }
                    else if (TryGetPartMonth(partFormat, part, out int monthNumValue))
                    {
                        Month = monthNumValue;
                    }
                    else if (TryGetPartYear(partFormat, part, out int yearNumValue))
                    {
                        Year = yearNumValue;
                    }
                    else if (IsPartTime(partFormat))
                    {
                        // Time parts are joined with spaces so that ParseTime can split them
                        // again; for example, parts 10:30 and PM give "10:30 PM".
                        Time = string.IsNullOrEmpty(Time)
                            ? part
                            : Time + " " + part;
                    }
                }

                if (!string.IsNullOrEmpty(Time))
                {
                    ParseTime();
                }

                // check values bad values
                if (Month > 12 && Day < 12)
                {
                    //swap
                    int tVal = Day;
                    // A month above 12 with a day below 12 is taken as swapped fields, so month 25
                    // with day 3 becomes day 25, month 3.
                    Day = Month;
                    Month = tVal;
                }

                // Values still out of range fall back to 1; for example, month 13 with day 12 is
                // not swapped and becomes month 1.
                if (Month > 12)
                {
                    Month = 1;
                }

                if (Day > 31)
                {
                    Day = 1;
                }
            }

            /// <summary>
            /// Keeps the last AM/PM token and the last hour:minute pair. The PM check compares the
            /// stored text exactly, so only "PM" adds 12 to hours below 12: 3 PM gives 15, 12 PM
            /// stays 12, and AM never changes the hours.
            /// </summary>
            private void ParseTime()
            {
                string[] times = Time.Split(' ');
                foreach (string part in times)
                {
                    if (IsPartAmPm(part))
                    {
                        AmPm = part;
                    }
                    else if (TryGetHourAndMinutes(part, out int iHours, out int iMinutes))
                    {
                        Hours = iHours;
                        Minutes = iMinutes;
                    }
                }

                if (!string.IsNullOrEmpty(AmPm) && AmPm == Pm && Hours < 12)
                {
                    Hours += 12;
                }
            }

            /// <summary>
            /// Builds the date with seconds fixed at 0. An impossible combination, such as day 31
            /// in a 30-day month, returns DateTime.Today instead of throwing.
            /// </summary>
            private DateTime GetDate(string date, string format, char separator = DefaultSeparator)
            {
                string convertedFormat = ConvertPdfDateFormat(format);
                Date = ReplaceDateSeparators(date);
                Format = ReplaceDateSeparators(convertedFormat);
                Separator = separator;
                CreateParts();

                try
                {
                    return new DateTime(Year, Month, Day, Hours, Minutes, 0);
                }
                catch
                {
                    return DateTime.Today;
                }
            }

            /// <summary>
            /// Day and month default to 1 and the year to the current year, so a pattern without a
            /// year part yields a date in the current year.
            /// </summary>
            private void Init()
            {
                Day = 1;
                Month = 1;
                Year = DateTime.Today.Year;
            }

            private bool TryGetPartDay(string partFormat, string partDate, out int numValue)
            {
                numValue = 1;
                return partFormat.ToLower().Contains(DayToken) && TryGetPartValidNumber(partDate, out numValue);
            }

            private bool TryGetPartMonth(string partFormat, string partDate, out int numValue)
            {
                numValue = 1;
                return partFormat.ToUpper().Contains(MonthToken) && TryGetPartValidNumber(partDate, out numValue);
            }

            private bool TryGetPartYear(string partFormat, string partDate, out int numValue)
            {
                // A two-digit year gets the prefix 20, so xy is read as 20xy; other lengths are
                // parsed as they are.
                string strYear = partDate.Length == 2 ? "20" + partDate : partDate;
                numValue = 1;
                return partFormat.ToLower().Contains(YearToken) && TryGetPartValidNumber(strYear, out numValue);
            }

            private bool TryGetHourAndMinutes(string partDate, out int hours, out int minutes)
            {
                bool hasHourNum = false;
                bool hasMinNum = false;
                hours = 0;
                minutes = 0;
                // Only a part with exactly one ':' and numbers on both sides counts as a time.
                string[] splittedDate = partDate.Split(HoursMinutesSeparator);
                if (splittedDate.Length == 2)
                {
                    hasHourNum = TryGetPartValidNumber(splittedDate[0], out hours);
                    hasMinNum = TryGetPartValidNumber(splittedDate[1], out minutes);
                }

                return hasHourNum && hasMinNum;
            }

            private bool TryGetPartValidNumber(string partDate, out int numValue) => int.TryParse(partDate, out numValue);
            /// <summary>
            /// A format part counts as time if it contains H, h, m or t. The day, month and year
            /// tests run first, so a numeric part whose format contains m is claimed as the month
            /// before this test is reached.
            /// </summary>
            private bool IsPartTime(string part) => part.Contains('H') || part.Contains('h') || part.Contains('m') || part.Contains('t');
            private bool IsPartAmPm(string part) => part.ToUpper() == Am || part.ToUpper() == Pm;

            /// <summary>
            /// Swaps the case of m and M and leaves every other character, so mm/dd/yyyy becomes
            /// MM/dd/yyyy, which .NET reads as a month, and HH:MM becomes HH:mm.
            /// </summary>
            private string ConvertPdfDateFormat(string pdfDateFormat)
            {
                char[] arrFormat = new char[pdfDateFormat.Length];

                for (int cnt = 0; cnt < pdfDateFormat.Length; cnt++)
                {
                    if (pdfDateFormat[cnt] == 'm') arrFormat[cnt] = 'M';
                    else if (pdfDateFormat[cnt] == 'M') arrFormat[cnt] = 'm';
                    else arrFormat[cnt] = pdfDateFormat[cnt];
                }

                return new string(arrFormat);
            }

            public DateTime ConvertPdfDateToDateTime(string pdfDate, string pdfDateFormat)
            {
                Init();
                string convertedFormat = ConvertPdfDateFormat(pdfDateFormat: pdfDateFormat);
                // An exact invariant-culture match wins; the lenient part-by-part parser runs only
                // when that match fails.
                if (DateTime.TryParseExact(pdfDate, convertedFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime convertedDate))
                    return convertedDate;
                string strDate = ReplaceDateSeparators(date: pdfDate);
                string strFormat = ReplaceDateSeparators(convertedFormat);
                // The day, month and year tests in CreateParts ignore letter case, so the second
                // m/M swap inside GetDate doesn't change which part is taken as the month.
                return GetDate(strDate, strFormat);
            }

            public string ConvertDateTimeToPdfDate(DateTime date, string pdfDateFormat)
            {
                string rFormat = ConvertPdfDateFormat(pdfDateFormat: pdfDateFormat);
                // MMMM is replaced before MMM. In the other order, MMMM would become MMM and still
                // print a month name; in this order both end as the numeric MM.
                rFormat = rFormat.Replace(oldValue: "MMMM", newValue: "MM");
                rFormat = rFormat.Replace(oldValue: "MMM", newValue: "MM");
                // A cloned culture format is used so that '/' and ':' in the pattern print as
                // those characters instead of the culture's own separators; the current culture
                // itself is not changed.
                DateTimeFormatInfo formatInfo = (DateTimeFormatInfo)CultureInfo.CurrentCulture.DateTimeFormat.Clone();
                formatInfo.DateSeparator = "/";
                formatInfo.TimeSeparator = ":";
                return date.ToString(rFormat, formatInfo);
            }

            private string ReplaceDateSeparators(string date)
            {
                string result = date;
                foreach (char ch in separators)
                {
                    result = result.Replace(ch, DefaultSeparator);
                }

                return result;
            }
        }
    }
}
