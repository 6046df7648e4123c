using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using DayOfWeek = System.DayOfWeek;

namespace cyvivan.Connect
{
    /// <summary>
    /// Extension helpers for ages, weekdays, German holidays, workday arithmetic, debit dates and
    /// Unix timestamps; weekday names and week starts follow the current culture.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static int GetAge(this DateTime birthday)
        {
            return GetAge(birthday, null, null);
        }

        /// <summary>
        /// An "at" in or before 1900 counts as missing and falls back to today, because HasRealValue
        /// treats such years as unset.
        /// </summary>
        public static int GetAge(this DateTime birthday, DateTime? at = null, UnitOfAge? unit = null)
        {
            DateTime thedate = at.HasRealValue() ? at.Value : DateTime.Today;
            if (unit.GetValueOrDefault() == UnitOfAge.Months)
            {
                return thedate.MonthDifference(birthday);
            }
            var age = thedate.Year - birthday.Year;
            // Lowers the age by one while the birthday has not yet come in that year, e.g. born
            // 2000-06-10, at 2024-06-09: 24 - 1 = 23.
            if (thedate < birthday.AddYears(age))
                age--;
            return age;
        }

        public static DateTime? ToPrivoriaTime(this DateTime? date)
        {
            if (date != null)
            {
                // Keeps only hour and minute, set on the fixed base day 1899-12-30; seconds and
                // the date part are dropped.
                DateTime dtRet= new DateTime(1899, 12, 30);               
                dtRet = dtRet.AddHours(date.Value.Hour).AddMinutes(date.Value.Minute);
                return dtRet;
            }
            return null;
        }
        /// <summary>
        /// Subtraction of the passed in date. Order doesn't matter since return value is absolute.
        /// </summary>
        public static int MonthDifference(this DateTime date1, DateTime date2)
        {
           // Counts calendar month boundaries first, e.g. Jan 31 to Feb 1 gives 1 before the check
           // below.
           int months= Math.Abs((date1.Month - date2.Month) + 12 * (date1.Year - date2.Year));
            // Swaps so date1 is the earlier date, letting AddMonths test whether the last month is
            // complete.
            if (date1 > date2)
            {
                var tmp = date2;
                date2 = date1;
                date1 = tmp;
            }
            // A month counts only once the day of month is reached; Jan 31 to Feb 1 yields 0, Jan
            // 15 to Mar 15 yields 2.
            if (date2 >= date1.AddMonths(months))
                return months;
            else
                return --months;
        }

        public static int NthDayOfWeekInMonth(this DateTime date)
        {
            int n = 1;
            // Steps back a week at a time while still in the month, so day 15 gives 3 and days 1
            // to 7 give 1.
            for (var iDt = date.AddDays(-7); iDt.Month == date.Month; iDt = iDt.AddDays(-7))
                n++;
            return n;
        }

        public static String GetDayOfWeekName(this DateTime date)
        {
            return GetDayOfWeekName(date.DayOfWeek);
        }

        public static String GetDayOfWeekName(this DayOfWeek day)
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.DayNames[(int)day];
        }

        public static String GetShortDayOfWeekName(this DateTime date)
        {
            return GetShortDayOfWeekName(date.DayOfWeek);
        }

        public static String GetShortDayOfWeekName(this DayOfWeek day)
        {
            // The modulo keeps the index within 0 to 6; the short form is the first two letters
            // plus a dot and throws for a day name shorter than two characters.
            return CultureInfo.CurrentCulture.DateTimeFormat.DayNames[(int)day % 7].Substring(0, 2) + ".";
        }

        /// <summary>
        /// Returns the start of the week based on the culture's week settings.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dt)
        {
            // Wraps to 0..6 so the result is never after dt, e.g. Sunday with Monday first gives
            // diff 6.
            int diff = (int)dt.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Returns the number of the day in a week starting with day one on the fist day of the week
        /// </summary>
        public static int NthDayInWeek(this DateTime dt)
        {
            int diff = (int)dt.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            // One-based: the culture's first weekday returns 1, the last returns 7.
            return diff + 1;
        }

        /// <summary>
        /// Returns the nth ocurrence of the week-day in the month.
        /// e.g. date.GetNthDayOfWeek(1, DayOfWeek.Monday)
        /// returns the 1st monday in the date's month.
        /// throws an exception if the nth occurence falls outside of the current month
        /// e.g. sunday.GetNthDayOfWeek(6,DayOfWeek.Sunday);
        /// will throw an exception as there is no 6th sunday in any month.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="n">The number of the instance</param>
        /// <param name="wd">The day of the week</param>
        /// <returns></returns>
        public static DateTime GetNthDayOfWeek(this DateTime dt, int n, DayOfWeek wd)
        {
            var mdate = new DateTime(dt.Year, dt.Month, 1);
            // Finds the first matching weekday, which always lies on day 1 to 7.
            while (mdate.DayOfWeek != wd)
                mdate = mdate.AddDays(1);
            var retDate = mdate.AddDays((n - 1) * 7);
            // The fifth occurrence exists only in some months; a sixth never does.
            if (retDate.Month != mdate.Month)
                throw new InvalidOperationException("Tag liegt nicht mehr im gleichen Monat!");
            else
                return retDate;
        }

        public static bool IsLastWdMonth(this DateTime dt)
        {
            //Test the "month" of today +7 days
            return !(dt.AddDays(7).Month == dt.Month);
        }

        /// <summary>
        /// Gets the last given weekday of the monht. For example you might ask for the last friday in the month.
        /// </summary>
        /// <param name="date"></param>
        /// <param name="dw"></param>
        /// <returns></returns>
        public static DateTime GetLastWdInMonth(this DateTime date, DayOfWeek dw)
        {
            int days = DateTime.DaysInMonth(date.Year, date.Month);
            var dt = new DateTime(date.Year, date.Month, days);
            // Walks back from the month's last day; at most six steps since every weekday occurs
            // within seven days.
            for (; dt.DayOfWeek != dw; dt = dt.AddDays(-1)) ;
            return dt;
        }

        /// <summary>
        /// Gets the smallest result of all dates in the Array
        /// </summary>
        /// <param name="dates"></param>
        /// <returns></returns>
        public static DateTime Min(params DateTime[] dates)
        {
            if (dates.Length < 1)
            {
                throw new ArgumentException("Pass at least on date.");
            }

            return dates.Min();
        }

        /// <summary>
        /// Gets the biggest result of all dates in the Array
        /// </summary>
        /// <param name="dates"></param>
        /// <returns></returns>
        public static DateTime Max(params DateTime?[] dates)
        {
            // Null entries are ignored; only an array with no non-null value throws.
            if (dates.Where(x => x.HasValue).Count() < 1)
            {
                throw new ArgumentException("Pass at least on date.");
            }

            return dates.Where(x => x.HasValue).Select(x => x.Value).Max();
        }

        public static DateTime? NullIf(this DateTime value, DateTime comparant)
        {
            if (value == comparant)
                return null;
            else
                return value;
        }

        public static DateTime? NullIf(this DateTime? value, DateTime comparant)
        {            
            // A null value never equals comparant, so null passes through unchanged.
            return value == comparant ? null : value;
        }
        /// <summary>
        /// Days and hours always appear when nonzero; numberOfUnits only limits minutes and
        /// seconds, so 1 day 2 h 3 min with the default gives "1 Tag 2 Stunden". A zero or negative
        /// span gives an empty string.
        /// </summary>
        public static string Format(this TimeSpan t, int numberOfUnits = 2)
        {
            var dt = string.Empty;
            var iCounter = 0;
            if (t.Days > 0)
            {
                // Placeholder {2} adds a separating space only when a unit was already written.
                dt += string.Format("{2}{0} Tag{1}", t.Days, t.Days > 1 ? "e" : "", iCounter > 0 ? " " : "");
                iCounter++;
            }
            if (t.Hours > 0)
            {
                dt += string.Format("{2}{0} Stunde{1}", t.Hours, t.Hours > 1 ? "n" : "", iCounter > 0 ? " " : "");
                iCounter++;
            }
            if ((iCounter < numberOfUnits) && t.Minutes > 0)
            {
                dt += string.Format("{2}{0} Minute{1}", t.Minutes, t.Minutes > 1 ? "n" : "", iCounter > 0 ? " " : "");
                iCounter++;
            }
            if ((iCounter < numberOfUnits) && t.Seconds > 0)
                dt += string.Format("{2}{0} Sekunde{1}", t.Seconds, t.Seconds > 1 ? "n" : "", iCounter > 0 ? " " : "");
            return dt;
        }

        /// <summary>
        /// This function returns a string with the name of the german holiday or a "" if it is not a holiday.
        /// Parameter "bSepa" specifies to calculate the valid holidays for the sepa direct debit reservation time.
        /// </summary>
        /// <param name="myDatum"></param>
        /// <param name="bSepa"></param>
        /// <returns></returns>
        public static string GetFeiertag(this DateTime myDatum, bool bSepa)
        {
            string sFeiertag = "";
            // Fixed-date holidays keyed as "day/month"; all other dates fall through to the
            // Easter-based check.
            switch (myDatum.Day + "/" + myDatum.Month)
            {
                case "1/1":
                    sFeiertag = "Neujahr"; break;
                case "25/12":
                    sFeiertag = "1. Weihnachtstag"; break;
                case "26/12":
                    sFeiertag = "2. Weihnachtstag"; break;
                case "1/5":
                    sFeiertag = "Tag der Arbeit"; break;
                // With bSepa these regional or non-banking days are not treated as holidays.
                case "3/10":
                    if (!bSepa)
                        sFeiertag = "Tag der dt. Einheit";
                    break;
                case "15/8":
                    if (!bSepa)
                        sFeiertag = "Mariae Himmelfahrt";
                    break;
                case "1/11":
                    if (!bSepa)
                        sFeiertag = "Allerheiligen";
                    break;
                default:
                    //Prüfen ob es ein Bewegl. Feiertag ist
                    sFeiertag = GetMovFeierTag(myDatum, bSepa);
                    break;
            }
            return sFeiertag;
        }

        public static DateTime? MoveToWeekday(this DateTime? date)
        {
            if (date.HasValue)
            {
                if (date.Value.DayOfWeek == DayOfWeek.Saturday)
                {
                    // Saturday moves to Monday, Sunday to Monday; weekdays are unchanged.
                    return date.Value.AddDays(2);
                }
                else if (date.Value.DayOfWeek == DayOfWeek.Sunday)
                {
                    return date.Value.AddDays(1);
                }
            }
            return date;
        }

        /// <summary>
        /// Testet, ob der angegebene Tag ein beweglicher Feiertag ist
        /// </summary>
        /// <param name="myDatum"></param>
        /// <returns></returns>
        private static string GetMovFeierTag(this DateTime myDatum, bool bSepa)
        {
            DateTime dtOstersonntag = GetOstersonntag(myDatum.Year);
            myDatum = myDatum.Date;
            //Prüfen der Beweglichen Feiertage
            if (myDatum == dtOstersonntag.AddDays(0) && !bSepa) return ("OsterSonntag");
            // Good Friday and Easter Monday count in both modes; the other movable days only when
            // bSepa is false.
            if (myDatum == dtOstersonntag.AddDays(-2)) return ("Karfreitag");
            if (myDatum == dtOstersonntag.AddDays(1)) return ("Ostermontag");
            if (myDatum == dtOstersonntag.AddDays(39) && !bSepa) return ("Christi Himmelfahrt");
            if (myDatum == dtOstersonntag.AddDays(49) && !bSepa) return ("Pfingstsonntag");
            if (myDatum == dtOstersonntag.AddDays(50) && !bSepa) return ("Pfingstmontag");
            if (myDatum == dtOstersonntag.AddDays(60) && !bSepa) return ("Fronleichnam");
            return ("");
        }

        /// <summary>
        /// Gibt für das angegebene Jahr das Datum des Ostersonntags an.
        /// Weitere Beweglich Feiertage lassen sich dann durch addieren bzw. Subtrahieren
        /// der Tage vom Sonntag erreichen.
        /// </summary>
        /// <param name="jahr"></param>
        /// <returns></returns>
        private static DateTime GetOstersonntag(int jahr)
        {
            int a, b, c, d, e;

            // Integer-arithmetic Easter Sunday calculation for the Gregorian calendar; every
            // division truncates, and the result falls in March or April.
            int k = jahr / 100;
            e = jahr - 19 * (jahr / 19);
            c = (k - 17) / 25;
            a = k - k / 4 - (k - c) / 3 + 19 * e + 15;
            a = a - 30 * (a / 30);
            a = a - (a / 28) * (1 - (a / 28) * (29 / (a + 1)) * ((21 - e) / 11));
            b = jahr + jahr / 4 + a + 2 - k + k / 4;
            b = b - 7 * (b / 7);
            d = a - b;

            // m is 3 or 4; for April the 31 days of March are subtracted from t.
            int m = 3 + (d + 40) / 44;
            int t = d + 28 - 31 * (m / 4);
            return new DateTime(jahr, m, t);
        }

        public static int NumberOfWorkdays(this DateTime startDay, DateTime endDay,
                                    bool isEndDateInclusive = false,
                                    bool isSaturdayAWorkday = false,
                                    List<DateTime> feiertage = null)
        {
            // Starting at -1 without inclusive end means the start day itself is not counted, e.g.
            // Monday to Friday gives 4, inclusive 5.
            int result = isEndDateInclusive ? 0 : -1;
            // Holidays are ignored when the list is null or empty.
            bool honorRest = !feiertage.IsNullOrEmpty();

            DateTime dt = startDay;
            while (dt.Date <= endDay.Date)
            {
                if (isSaturdayAWorkday || dt.DayOfWeek != DayOfWeek.Saturday)
                {
                    if (dt.DayOfWeek != DayOfWeek.Sunday)
                    {
                        if ((!honorRest) || !feiertage.Any((DateTime f) => f.Date == dt.Date))
                            result++;
                    }
                }
                dt = dt.AddDays(1);
            }
            // An end before the start yields -1 or 0 before the clamp, so the result is never
            // negative.
            return Math.Max(result, 0);
        }

        public static DateTime AddWorkdays(this DateTime date, int days, bool checkBankfeiertage)
        {
            // The start date itself never counts; each step moves one day and counts only weekdays
            // that are not holidays.
            int add = (days < 0 ? -1 : 1);
            days = Math.Abs(days);
            int count = 0;
            while (count < days)
            {
                date = date.AddDays(add);
                if ((date.DayOfWeek != DayOfWeek.Saturday) &&
                    (date.DayOfWeek != DayOfWeek.Sunday) &&
                    GetFeiertag(date, checkBankfeiertage).Length <= 0)
                    count++;
            }
            return date;
        }

        public static DateTime GetNextWorkday(this DateTime date, bool checkBankfeiertage)
        {
            // Returns date unchanged if it is already a workday, otherwise the next later one.
            while ((date.DayOfWeek == DayOfWeek.Saturday) ||
                    (date.DayOfWeek == DayOfWeek.Sunday) ||
                    (GetFeiertag(date, checkBankfeiertage)).Length > 0)
            {
                date = date.AddDays(1);
            }
            return date;
        }

        public static DateTime GetPreviousWorkday(this DateTime date, bool checkBankfeiertage)
        {
            while ((date.DayOfWeek == DayOfWeek.Saturday) ||
                   (date.DayOfWeek == DayOfWeek.Sunday) ||
                   (GetFeiertag(date, checkBankfeiertage)).Length > 0)
            {
                date = date.AddDays(-1);
            }
            return date;
        }

        /// <summary>
        /// Infinite lazy sequence; callers must stop it, e.g. with First or Take.
        /// </summary>
        public static IEnumerable<DateTime> GetDebitDates(this DateTime date, IEnumerable<int> targetDays)
        {
            if (targetDays == null || targetDays.Count() == 0)
                throw new ArgumentException("EligibleDays must not be empty!");
            int month = date.Month;
            int year = date.Year;
            while (true)
            {
                foreach (int targetDay in targetDays)
                {
                    if (DateTime.DaysInMonth(year, month) >= targetDay)
                    {
                        var ret = new DateTime(year, month, targetDay);
                        // Dates before the start day are skipped; within a month they follow the
                        // order of targetDays, not sorted.
                        if (ret.Date >= date.Date)
                            yield return ret;
                    }
                    else
                    {
                        // A target day beyond the month's length, e.g. 31 in April, becomes the
                        // first day of the next month.
                        var ret = new DateTime(year, month, DateTime.DaysInMonth(year, month)).AddDays(1);
                        if (ret.Date >= date.Date)
                        yield return ret;
                    }
                }
                if (++month > 12)
                {
                    month = 1;
                    ++year;
                }
            }
        }

        public static DateTime GetNextDebitDate(this DateTime startDate, bool checkBankfeiertage,
            IEnumerable<int> targetDays = null)
        {
            // With no target days the start date itself is moved to a workday.
            if (targetDays != null && targetDays.Count() > 0)
                return startDate.GetDebitDates(targetDays)
                    .First()
                    .GetNextWorkday(checkBankfeiertage);
            else
                return startDate.GetNextWorkday(checkBankfeiertage);
        }

        public static DateTime? Localize(this DateTime? input)
        {
            if (input.HasValue && input.Value.Kind == DateTimeKind.Unspecified)
                return DateTime.SpecifyKind(input.Value, DateTimeKind.Local);
            return input;
        }

        public static DateTime? RoundToLocalDate(this DateTime? input)
        {
            if (!input.HasValue)
                return null;
            return input.Value.RoundToLocalDate();
        }

        public static DateTime RoundToLocalDate(this DateTime input)
        {
            var dt = input.ToLocalTime();
            // From noon on, rounds up to the next local day, so 13:00 gives the following
            // midnight.
            if (dt.Hour >= 12)
                return dt.Date.AddDays(1);
            else
                return dt.Date;
        }

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long GetCurrentUnixTimestampMillis()
        {
            // Millisecond fractions are truncated toward zero by the cast.
            return (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
        }

        public static long ToUnixMillis(this DateTime date)
        {
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        public static long ToUnixSeconds(this DateTime date)
        {
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        public static DateTime FromEpochMillis(this long millis)
        {
            // The result has Kind Utc, since the epoch does.
            return UnixEpoch.AddMilliseconds(millis);
        }

        public static DateTime FromEpoch(this long seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }

        public static DateTime? NormalizeTimeOfDay(this DateTime? dt)
        {
            if (!dt.HasValue)
            {
                return dt;
            }
            // Keeps only the time of day on 1970-01-01 UTC so times compare regardless of date.
            return UnixEpoch.Add(dt.Value.TimeOfDay);
        }

        public static DateTime EndOfYear(this DateTime dt)
        {
            return new DateTime(dt.Year, 12, 31, 23, 59, 59, DateTimeKind.Local);
        }

        public static bool HasRealValue(this DateTime? date)
        {
            if (date.HasValue)
                return date.Value.Year > 1900;
            return false;
        }

        public static bool ContainsOnlySameYear(this DateTime oldValue, DateTime newValue)
        {
            // True only when both share a year and newValue is January 1.
            return oldValue.Year == newValue.Year && newValue.Month == 1 && newValue.Day == 1;
        }

        public static DateTime ComputeSepaMandateExpiry(this DateTime startDate)
        {
            return startDate.AddMonths(36);
        }

        /// <summary>
        /// Adds a full day and substracts one seconds so that a query like
        /// "dateField >= start and dateField < end" returns items from the whole end day
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static DateTime IncludeDay(this DateTime input)
        {
            // Avoids overflow past DateTime.MaxValue when adding a day.
            if (input >= new DateTime(9999, 12, 31))
                return input;
            return input.Date.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// If the date is null, it takes today. 
        /// <para>If a limit is surpassed, it takes the limit (today if null)</para>
        /// </summary>
        /// <param name="date"></param>
        /// <param name="limitPastDays">If more far away this day will be taken</param>
        /// <param name="limitFutureDays">If more far away this day will be taken</param>
        /// <returns></returns>
        public static DateTime IsInDayRange(this DateTime? date, bool IncludeDayWhenNull = false, int limitPastDays = -45, int limitFutureDays = 90)
        {
            // Accepts limits with either sign; the past limit becomes negative and the future
            // limit positive.
            limitPastDays = limitPastDays > 0 ? limitPastDays * -1 : limitPastDays; //make it negativ
            limitFutureDays = limitFutureDays < 0 ? limitFutureDays * -1 : limitFutureDays; //make it positiv

            // Null or a year up to 1900 yields today, or tomorrow when IncludeDayWhenNull is set.
            if (!date.HasRealValue())
            {
                return IncludeDayWhenNull ? DateTime.Today.AddDays(1) : DateTime.Today;
            }
            else if (date.Value < DateTime.Now.AddDays(limitPastDays))
            {
                return DateTime.Today.AddDays(limitPastDays);
            }
            else if (date.Value > DateTime.Now.AddDays(limitFutureDays))
            {
                return DateTime.Today.AddDays(limitFutureDays);
            }
            else
            {
                return date.Value;
            }
        }
    }
}
