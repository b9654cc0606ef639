/*
 * Numbers weeks using the culture's first day of the week. A partial first week of four or more
 * days counts as week 1; a shorter one belongs to the last week of the previous year. Also
 * converts a DateTime to whole milliseconds.
 */
namespace Zalbevan
{
    using System;
    using System.Globalization;

    public static class DateTimeExtensions
    {
        public static Int32 GetWeekOfYear(this DateTime dateTime, CultureInfo cultureInfo = null)
        {
            cultureInfo ??= CultureInfo.CurrentCulture;

            var dateTimeFormatInfo = cultureInfo.DateTimeFormat;

            var calander = cultureInfo.Calendar;

            // Returns how many days of the year come before the first full week. With a
            // Monday-style start, Jan 1 on a Thursday gives (8-4)%7=4. With a Sunday start, Jan 1
            // on a Saturday gives 7-6=1.
            Int32 getDayOfWeek(Int32 year, DateTimeFormatInfo _dateTimeFormatInfo)
            {
                var january1 = new DateTime(year, 1, 1);

                var dotw = (Int32)calander.GetDayOfWeek(january1);

                if (_dateTimeFormatInfo.FirstDayOfWeek != DayOfWeek.Sunday)
                {
                    return (8 - dotw) % 7;
                }
                else
                {
                    return 7 - dotw;
                }
            }

            var doy = dateTime.DayOfYear;

            var dow1 = getDayOfWeek(dateTime.Year, dateTimeFormatInfo);

            if (doy <= dow1)
            {
                if (dow1 >= 4)
                {
                    return 1;
                }

                var year = dateTime.Year - 1;

                var dow1PreviousYear = getDayOfWeek(year, dateTimeFormatInfo);

                if (4 == dow1PreviousYear)
                {
                    return 53;
                }

                if (5 == dow1PreviousYear && DateTime.IsLeapYear(year))
                {
                    return 53;
                }

                return 52;
            }
            else
            {
                // Example: a leading count of 4 and day of year 5 give ceil(1/7)=1, then +1 for
                // the counted partial week, so week 2.
                var res = (Int32)Math.Ceiling((double)(doy - dow1) / 7);

                if (dow1 >= 4)
                {
                    res++;
                }

                // Week 53 becomes week 1 when the next year's partial first week is long enough to
                // count as a week of its own.
                if (53 == res && getDayOfWeek(dateTime.Year + 1, dateTimeFormatInfo) >= 4)
                {
                    return 1;
                }

                return res;
            }
        }

        /// <summary>
        /// Integer division drops leftover ticks, and the count starts at DateTime.MinValue.
        /// </summary>
        public static Int64 GetTotalMilliseconds(this DateTime dateTime) => dateTime.Ticks / TimeSpan.TicksPerMillisecond;
    }
}
