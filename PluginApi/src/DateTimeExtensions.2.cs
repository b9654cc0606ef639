/*
 * Computes a week-of-year number from how many days of the year fall in its first, possibly
 * partial, week, and converts ticks to milliseconds. GetWeekOfYear calls GetDaysInFirstWeek for
 * the current year and, at the year boundaries, for the next or previous year, passing a
 * CalendarInfo built from the chosen culture.
 */
namespace Zalbevan
{
    using global::System;
    using global::System.Globalization;
    using global::System.Runtime.InteropServices;
    
    public static class DateTimeExtensions
    {
        public static Int32 GetWeekOfYear(this DateTime dateTime, CultureInfo cultureInfo = null)
        {
            cultureInfo ??= CultureInfo.CurrentCulture;
            
            var info = new CalendarInfo();
            info.Format = cultureInfo.DateTimeFormat;
            info.Calendar = cultureInfo.Calendar;
            var dayOfYear = dateTime.DayOfYear;
            // A first week of 4 or more days counts as week 1; a shorter one belongs to the
            // previous year's last week.
            var daysInFirstWeek = GetDaysInFirstWeek(dateTime.Year, ref info);
            
            if (dayOfYear > daysInFirstWeek)
            {
                // Example: Monday-based week, Jan 1 on Thursday gives 4 first-week days; Jan 12 is
                // day 12, so ceil((12-4)/7)=2, plus 1 for the full first week, gives week 3.
                var weekOfYear = (Int32)Math.Ceiling((dayOfYear - daysInFirstWeek) / 7.0);
                if (daysInFirstWeek >= 4)
                {
                    weekOfYear += 1;
                }
                
                // A week 53 becomes week 1 when the next year's first week has 4 or more days,
                // since those dates then belong to that week.
                return weekOfYear == 53 && GetDaysInFirstWeek(dateTime.Year + 1, ref info) >= 4 ? 1 : weekOfYear;
            }
            
            if (daysInFirstWeek >= 4)
            {
                return 1;
            }
            
            // Early days in a short first week take the previous year's last week number, 52 or
            // 53.
            var previousYear = dateTime.Year - 1;
            var previousDaysInFirstWeek = GetDaysInFirstWeek(previousYear, ref info);
            // && binds tighter than ||: 53 when the previous year's first week had 4 days, or had
            // 5 and that year was a leap year.
            if (previousDaysInFirstWeek == 4 || previousDaysInFirstWeek == 5 && DateTime.IsLeapYear(previousYear))
            {
                return 53;
            }
            
            return 52;
        }
        
        public static Int64 GetTotalMilliseconds(this DateTime dateTime)
        {
            // Counts milliseconds since DateTime.MinValue, not since the Unix epoch.
            return dateTime.Ticks / TimeSpan.TicksPerMillisecond;
        }
        
        /// <summary>
        /// Non-Sunday cultures use (8 - weekday) % 7, so Jan 1 on Thursday (4) gives 4 days; Sunday
        /// cultures use 7 - weekday, so Jan 1 on Saturday gives 1.
        /// </summary>
        private static Int32 GetDaysInFirstWeek(Int32 year, ref CalendarInfo info)
        {
            var jan1DayOfWeek = info.Calendar.GetDayOfWeek(new DateTime(year, 1, 1));
            return info.Format.FirstDayOfWeek != DayOfWeek.Sunday
                ? (8 - (Int32)jan1DayOfWeek) % 7
                : 7 - (Int32)jan1DayOfWeek;
        }
        
        [StructLayout(LayoutKind.Auto)]
        private struct CalendarInfo
        {
            public Calendar Calendar;
            public DateTimeFormatInfo Format;
        }
    }
}
