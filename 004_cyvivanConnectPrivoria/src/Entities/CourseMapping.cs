#region
    using System;
    using System.Collections.Generic;
    using cyvivan.Connect.ServiceModel;

#endregion

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    ///     Helper implementation to map Privoria-specific course meta data to the canonical OR API implementation.
    /// </summary>
    public static class CourseMapping
    {
        #region Public Methods and Operators

        /// <summary>
        ///     Doz-part of Privoria is pretty much doing all of the CourseStatus things.
        /// </summary>
        /// <param name="status">
        ///     The status.
        /// </param>
        /// <param name="kurs">
        ///     The kurs.
        /// </param>
        /// <param name="kurs_aa">
        ///     The kurs and.
        /// </param>
        /// <param name="webHighlights">
        /// </param>
        public static void PopulateCourseStatus(this CourseStatus status, KURSE kurs, KURSE_AA kurs_aa
            , WEB_KURSHIGHLIGHTS webHighlights)
        {
            // The returned list is not used; status does not receive the registration modes here.
            GetSupportedRegistrationModes(kurs.WebFlags);
            status.CourseId = kurs.NR;
            status.CurAttend = kurs.TEIL_AKT ?? 0;
            status.MinAttend = kurs.TEIL_MIN ?? 0;
            status.MaxAttend = kurs.TEIL_MAX ?? 0;
            status.WaitingList = kurs.TEIL_WART ?? 0;
            // Each count falls back to 0 when the column is null.
            status.Cancelled = kurs.AUSFALL.ToBool();
            status.Bookable = BookableEnum.Bookable;
            // BookableFrom is null when there is no KURSE_AA row.
            status.BookableFrom = kurs_aa?.anm_beginn;
            status.BookableTo = kurs.ANM_ENDE;
            status.Visible = kurs.InternetAktiv.ToBool();
            status.VisibleFrom = kurs.InternetVon;
            status.VisibleTo = kurs.InternetBis;
            // Without a highlight row every highlight field is reset, so a reused status object
            // keeps no old highlight values.
            if (webHighlights != null)
            {
                status.IsHighlight = true;
                status.IsHighlightFrom = webHighlights.von;
                status.IsHighlightTo = webHighlights.bis;
                status.HighlightWeight = webHighlights.gewichtung;
            }
            else
            {
                status.IsHighlight = false;
                status.IsHighlightFrom = null;
                status.IsHighlightTo = null;
                status.HighlightWeight = null;
            }
        }

        /// <summary>
        ///     Populates the necessary pieces of  Privoria's KURSTAGE so its reasonably understandable.
        /// </summary>
        /// <param name="t">
        ///     KURSTAGE entity or table.
        /// </param>
        /// <param name="date">
        ///     CourseDate to take arguments from.
        /// </param>
        public static void PopulateFromCourseDate(this KURSTAGE t, CourseDate date)
        {
            // Just quickly get over with the break.
            // ReSharper disable once PossibleInvalidOperationException
            t.PAUSE = (short)date.BreakTime;

            // The german way.
            if (date.StartDate.HasRealValue())
            {
                // Strips hour, minute and second so DATUM holds only the day; milliseconds are
                // kept, and the time is stored separately in ZEIT_BEG.
                t.DATUM = date.StartDate.Value
                    .AddHours(date.StartDate.Value.Hour * -1)
                    .AddMinutes(date.StartDate.Value.Minute * -1)
                    .AddSeconds(date.StartDate.Value.Second * -1);

                t.WOTAG = date.StartDate.Value.NthDayInWeek();

                // Times are stored on the fixed 1899-12-30 base date with only hour and minute,
                // converted to local time first; seconds are dropped.
                t.ZEIT_BEG = new DateTime(1899, 12, 30, date.StartDate.Value.ToLocalTime().Hour,
                    date.StartDate.Value.ToLocalTime().Minute, 0);

                // A start at exactly midnight is treated as "no time given", so StartTime, when
                // present, supplies the hour and minute instead.
                if (date.StartTime != null && t.ZEIT_BEG.Value.Hour == 0 && t.ZEIT_BEG.Value.Minute == 0)
                {
                    int hours = date.StartTime.Value.Hour;
                    int min = date.StartTime.Value.Minute;
                    t.ZEIT_BEG = t.ZEIT_BEG.Value.AddHours(hours).AddMinutes(min);
                }
            }

            if (date.EndDate.HasRealValue())
            {
                // End time uses the same 1899-12-30 base date and local-time conversion as
                // ZEIT_BEG.
                t.ZEIT_ENDE = new DateTime(1899, 12, 30, date.EndDate.Value.ToLocalTime().Hour,
                    date.EndDate.Value.ToLocalTime().Minute, 0);

                // As for the start, a midnight end counts as unset and is filled from EndTime when
                // present.
                if (date.EndTime != null && t.ZEIT_ENDE.Value.Hour == 0 && t.ZEIT_ENDE.Value.Minute == 0)
                {
                    int hours = date.EndTime.Value.Hour;
                    int min = date.EndTime.Value.Minute;
                    t.ZEIT_ENDE = t.ZEIT_ENDE.Value.AddHours(hours).AddMinutes(min);
                }
            }

            // Duration in minutes, 0 unless both times are set. Example: 09:00 to 12:30 gives 210.
            t.MINUTEN = (short)((t.ZEIT_ENDE != null && t.ZEIT_BEG != null) ? t.ZEIT_ENDE.Value.Subtract(t.ZEIT_BEG.Value).TotalMinutes : 0);
            // The break is subtracted afterwards, so 210 minutes with PAUSE 15 stores 195; with no
            // times set the result goes negative by PAUSE.
            t.MINUTEN = (short?)(t.MINUTEN - t.PAUSE);
        }

        /// <summary>
        /// Maps Privoria Kursmodell to the OS one.
        /// </summary>
        /// <param name="tag">
        /// The tag.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="vendorId">
        /// The vendor id.
        /// </param>
        /// <returns>
        /// The <see cref="CourseDate"/>.
        /// </returns>
        public static CourseDate ToCourseDate(this KURSTAGE tag, int index, string vendorId)
        {
            return new CourseDate
            { 
                StartDate = 
                        // ReSharper disable once PossibleInvalidOperationException
                        tag.DATUM.Value.Add(new TimeSpan(
                        tag.ZEIT_BEG.Value.Hour, 
                        tag.ZEIT_BEG.Value.Minute, 
                        tag.ZEIT_BEG.Value.Second
                    )),
                EndDate =
                    tag.DATUM.Value.Add(new TimeSpan(
                        tag.ZEIT_ENDE.Value.Hour, 
                        tag.ZEIT_ENDE.Value.Minute, 
                        tag.ZEIT_ENDE.Value.Second
                    )),
                LecturerId = tag.DNR.Globalize(vendorId, GlobalId.LecturerType),
                SortIndex = index + 1  // Privoria stores starting at 0.
            };
        }

        /// <summary>
        /// Gets a <see cref="CourseSummary"/> from a <see cref="KURSE"/>
        /// </summary>
        /// <param name="kurs">
        /// </param>
        /// <param name="kurs_aa">
        /// </param>
        /// <param name="webHighligths">
        /// </param>
        /// <returns>
        /// </returns>
        public static CourseSummary ToCourseSummary(this KURSE kurs, KURSE_AA kurs_aa, WEB_KURSHIGHLIGHTS webHighligths)
        {
            // A start or end with no parsable "hh:mm" time keeps just the date, or null when there
            // is no date.
            DateTime? startDate = extractDateTime(kurs.BEGINN_DAT, kurs.BEGINN);
            DateTime? endDate = extractDateTime(kurs.ENDE_DAT, kurs.ENDE);

            var course = new CourseSummary();
            // Status fields are filled first; the summary fields below are set after that.
            course.PopulateCourseStatus(kurs, kurs_aa, webHighligths);
            // Throws for course numbers shorter than 2 characters; the first character is dropped.
            course.CourseNumber = getRawCourseNumber(kurs.NR);
            course.Period = kurs.SEMESTER;
            course.Title = kurs.KURZBEZ;
            course.SubTitle = kurs.TITEL;
            course.CourseType = kurs.KURS_ART;
            course.StartDate = startDate;
            course.EndDate = endDate;
            return course;
        }

        /// <summary>
        /// See "PrüfSatzAnmeldung" in the Privoria documentation.
        /// Values: 
        /// 0 = Onlineanmeldung aus Kursdetailseite
        /// 1 = Onlineanmeldung untersagt
        /// 2 = Automatisch (Grund: Preis = 0)
        /// 3 = Korrektur
        /// 4 = Anmeldung von Warteliste
        /// 8 = Über das Warenkorbsystem anmelden
        /// 16 = Automatisch (Grund: Kursgebühr kleiner/gleich 0.5 Euro)
        /// 32 = Onlineanmeldung per Plugin
        /// </summary>
        /// <param name="webFlags">
        /// The web Flags.
        /// </param>
        /// <returns>
        /// The <see cref="List{RegistrationMode}"/>.
        /// </returns>
        public static List<RegistrationMode> GetSupportedRegistrationModes(this int? webFlags)
        {
            var reval = new List<RegistrationMode>();
            // Null and the exact value 1 both yield an empty list, so no registration mode is
            // offered.
            if ((webFlags == null) || (webFlags.Value == 1))
            {
                return reval;
            }

            // Online and Automated are always added as a pair, whichever of the two flags is set.
            if (webFlags.Value.IsFlagged(0) || webFlags.Value.IsFlagged(2))
            {
                reval.Add(RegistrationMode.Online);
                reval.Add(RegistrationMode.Automated);
            }

            if (webFlags.Value.IsFlagged(4))
            {
                reval.Add(RegistrationMode.Correction);
            }

            if (webFlags.Value.IsFlagged(32))
            {
                reval.Add(RegistrationMode.Kiosk);
            }

            if (webFlags.Value.IsFlagged(8))
            {
                reval.Add(RegistrationMode.ShoppingCart);
            }

            if (webFlags.Value.IsFlagged(16))
            {
                reval.Add(RegistrationMode.CorrectionWaitingList);
            }

            return reval;
        }

        /// <summary>
        /// The to Privoria.
        /// </summary>
        /// <param name="level">
        /// The level.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ToStatus1(this RegistrationLevel level)
        {
            switch (level)
            {
                case RegistrationLevel.Normal:
                    return "A";
                case RegistrationLevel.Inactive:
                    return "I";
                case RegistrationLevel.WaitingList:
                    return "W";
                case RegistrationLevel.Prebooked:
                    return "P";
                case RegistrationLevel.Invoiced:
                    return "S";
                default:
                    // An unmapped level maps to an empty status string.
                    return "";
            }
        }

        public static RegistrationLevel ToRegistrationLevel(this string status1)
        {
            // Only a single upper-case character is recognised; lower case, padded or longer
            // values give Unknown.
            if (status1 != null && status1.Length == 1)
            {
                switch (status1[0])
                {
                    case 'A':
                        return RegistrationLevel.Normal;
                    case 'I':
                        return RegistrationLevel.Inactive;
                    case 'W':
                        return RegistrationLevel.WaitingList;
                    case 'P':
                        return RegistrationLevel.Prebooked;
                    case 'S':
                    // 'S' and 'Z' both map to Invoiced, so ToStatus1 turns either one back into
                    // "S".
                    case 'Z':
                        return RegistrationLevel.Invoiced;
                    case 'F':
                        return RegistrationLevel.UnwantedParticipant;
                }
            }
            return RegistrationLevel.None;
        }

        /// <summary>
        /// Determines whether the current status results on a occupation of a course. For example
        /// a inactive registration will not be treated as a ocupation, but an implicit won over a FK.
        /// </summary>
        /// <param name="status1">
        /// The status 1.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool RequiresSeat(this string status1)
        {
            // A missing status counts as occupying a seat, and so does an empty or whitespace-only
            // one.
            if (status1 == null)
            {
                return true;
            }

            // Matching ignores case and surrounding whitespace, unlike ToRegistrationLevel.
            switch (status1.Trim().ToLower())
            {
                case "":
                case "a": // registration
                case "t": // reservation
                case "p": // prebooked
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The is waiting list.
        /// </summary>
        /// <param name="status1">
        /// The status 1.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool IsWaitingList(this string status1)
        {
            return status1 != null && status1.Trim().ToLower() == "w";
        }

        /// <summary>
        ///     Determines whether the current status can ugpraded to the desired possibly implicitly (if desired).
        /// </summary>
        /// <param name="curStatus">
        ///     The cur status.
        /// </param>
        /// <param name="desired">
        ///     The desired.
        /// </param>
        /// <param name="allowImplicitWaitingListUpgrade">
        ///     The allow implicit waiting list upgrade.
        /// </param>
        /// <returns>
        ///     The <see cref="bool" />.
        /// </returns>
        public static bool IsUpgradable(this string curStatus, Attendant desired, bool allowImplicitWaitingListUpgrade)
        {
            if (curStatus == null) 
            { 
                return false; 
            }

            // If we already have the specified level, nothing to do here...
            if (curStatus.ToRegistrationLevel() == desired.RegistrationLevel)
            {
                return false;
            }

            switch (curStatus.Trim().ToLower())
            {
                case "i": // inactive has precedence
                case "p": // prebooked
                    return true;
                // A waiting-list entry is upgraded only when the caller allows it.
                case "w": // waiting list can be upgraded on demand
                    return allowImplicitWaitingListUpgrade;
                default:
                    return false;
            }
        }

        #endregion

        #region Methods

        private static DateTime? extractDateTime(DateTime? datePart, string timePart)
        {
            if (datePart.HasValue && !String.IsNullOrEmpty(timePart))
            {
                string[] tsParts = timePart.Split(':');
                // Only the exact form "hh:mm" is used; anything else returns the date alone.
                // Example: date plus "18:30" gives 18:30 on that date.
                if (tsParts.Length == 2)
                {
                    int hh = 0,
                        mm = 0;

                    if (Int32.TryParse(tsParts[0], out hh) && Int32.TryParse(tsParts[1], out mm))
                    {
                        return datePart.Value.Add(new TimeSpan(hh, mm, 0));
                    }
                }
            }

            return datePart;
        }

        private static string getRawCourseNumber(this string courseId)
        {
            if (String.IsNullOrEmpty(courseId) || courseId.Length < 2)
            {
                throw new ArgumentException("Course id must be of length 2 or greater.");
            }

            // Example: "K1234" gives "1234".
            return courseId.Substring(1);
        }

        #endregion
    }
}
