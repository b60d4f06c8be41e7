/*
 * Covers PdfDateTimeHelper in two directions. ParseDateTime reads PDF "D:" dates with their
 * offsets into UTC values. DateTimeToPdfDate and PdfDateToDateTime write and read form field dates
 * by a format such as dd-mm-yyyy HH:MM, where mm is the month and MM the minute, as 15-01-2023
 * 10:30 shows.
 */
using System;
using System.Globalization;
using System.Threading;
using Ixnetec.SignPro.Helpers;
using Xunit;

namespace SignPro.Tests
{
    public class PdfDateTimeHelperTests
    {
        /// <summary>
        /// The offset is taken off the written time: 10:30 at +01'00 is 09:30 UTC and at -05'30 is
        /// 16:00; the third case lacks the closing quote, and Z means no offset, leaving 10:30.
        /// </summary>
        [Theory]
        [InlineData("D:20230115103000+01'00'", 9, 30)]
        [InlineData("D:20230115103000-05'30'", 16, 0)]
        [InlineData("D:20230115103000+01'00", 9, 30)]
        [InlineData("D:20230115103000Z", 10, 30)]
        public void APdfDateIsReadAsUtc(string pdfDate, int hour, int minute)
        {
            DateTime date = PdfDateTimeHelper.ParseDateTime(pdfDate);

            Assert.Equal(new DateTime(2023, 1, 15, hour, minute, 0), date);
            Assert.Equal(DateTimeKind.Utc, date.Kind);
        }

        [Fact]
        public void AnImpossibleDateGivesMinValue()
        {
            // January has no day 00; the helper is expected to return MinValue rather than throw.
            Assert.Equal(DateTime.MinValue, PdfDateTimeHelper.ParseDateTime("D:20230100103000Z"));
        }

        [Fact]
        public void AFieldDateIsWrittenAndReadBackInItsPdfFormat()
        {
            var date = new DateTime(2023, 1, 15, 10, 30, 0);

            string text = PdfDateTimeHelper.DateTimeToPdfDate(date, "dd-mm-yyyy HH:MM");

            Assert.Equal("15-01-2023 10:30", text);
            Assert.Equal(date, PdfDateTimeHelper.PdfDateToDateTime(text, "dd-mm-yyyy HH:MM"));
        }

        [Fact]
        public void AFieldDateKeepsTheSeparatorsOfItsFormatInAnyCulture()
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // Dots as both date and time separators: the output must still carry the slash and
            // colon written in the format, not the culture's.
            culture.DateTimeFormat.DateSeparator = ".";
            culture.DateTimeFormat.TimeSeparator = ".";
            Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                Assert.Equal("01/15/2023 10:30", PdfDateTimeHelper.DateTimeToPdfDate(new DateTime(2023, 1, 15, 10, 30, 0), "mm/dd/yyyy HH:MM"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void AFieldDateWithOtherSeparatorsIsReadPartByPart()
        {
            // The text has dots where the format has dashes and is still read, and 10:05 PM read
            // with h and tt becomes 22:05.
            Assert.Equal(new DateTime(2023, 1, 15, 22, 5, 0), PdfDateTimeHelper.PdfDateToDateTime("15.01.2023 10:05 PM", "dd-mm-yyyy h:MM tt"));
        }
    }
}
