/*
 * Extension helpers over course records: date, seat and registration-window checks on
 * CourseStatus, bookability tests on BookableEnum, error-list building, fee-group child detection,
 * culture-based text overrides and a pruned copy that blanks list-typed properties. Most are
 * independent checks on the values passed in. LocalizeContents relies on GetLocalizedContents for
 * a two-step culture lookup. GetPrunedCopy shares a static set of field names and a static setter
 * cache across all calls. EscapeTag and UnescapeTag swap commas and a marker text in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace cyvivan.Connect.ServiceModel
{
    public static class CourseExtensions
    {
        /// <summary>
        /// A null summary or a missing StartDate counts as not started. Only calendar dates are
        /// compared, so a course starting today returns false and only a start date of yesterday or
        /// earlier returns true.
        /// </summary>
        public static bool HasStarted(this CourseStatus summary)
        {
            if (summary == null)
                return false;
            if (!summary.StartDate.HasValue)
                return false;
            return summary.StartDate.Value.Date < DateTime.Today;
        }

        /// <summary>
        /// Same date-only rule as HasStarted: a course ending today is not yet finished.
        /// </summary>
        public static bool HasFinished(this CourseStatus summary)
        {
            if (summary == null)
                return false;
            if (!summary.EndDate.HasValue)
                return false;
            return summary.EndDate.Value.Date < DateTime.Today;
        }


        /// <summary>
        /// When given, curAttend and maxAttend replace the course's stored counts. Example:
        /// MaxAttend 10, CurAttend 8, WaitingList 1, minQty 2. With waitingListBlocksSeats the
        /// check is 8+1+2=11 &gt; 10, so it is sold out. Without it the check is 8+2=10, which is
        /// not &gt; 10, so it is not sold out unless the partner limit applies. Expects a non-null
        /// course.
        /// </summary>
        public static bool IsSoldOut(this CourseStatus course, bool waitingListBlocksSeats, int minQty, int? curAttend = null, int? maxAttend = null)
        {
            int maxAtt = maxAttend ?? course.MaxAttend;
            int curAtt = curAttend ?? course.CurAttend;

            if (waitingListBlocksSeats && curAtt + course.WaitingList + minQty > maxAtt)
                return true;

            // A positive MaxPartner that CurPartner has reached marks the course sold out
            // regardless of seats. A null or zero MaxPartner turns this check off.
            if (course.MaxPartner != null && course.MaxPartner > 0 && course.CurPartner >= course.MaxPartner.Value)
                return true;

            return (curAtt + minQty) > maxAtt;
        }

        public static bool IsBookableOnline(this CourseStatus course)
        {
            if (course == null)
                return false;
            return IsBookableOnline(course.Bookable);
        }

        /// <summary>
        /// Only these four values count as bookable online. Every other value returns false.
        /// </summary>
        public static bool IsBookableOnline(this BookableEnum bookableEnum)
        {
            switch (bookableEnum)
            {
                case BookableEnum.Bookable:
                case BookableEnum.OnlineByExternalRequest:
                case BookableEnum.OnlineByExternalRequestAndOnlinePayment:
                case BookableEnum.OnlyProspectiveBuyer:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsBookableGenerally(this CourseStatus course)
        {
            if (course == null)
                return false;
            return IsBookableGenerally(course.Bookable);
        }

        /// <summary>
        /// Broader than IsBookableOnline: every value except NotBookable counts.
        /// </summary>
        public static bool IsBookableGenerally(this BookableEnum bookable)
        {
            return bookable != BookableEnum.NotBookable;
        }

        /// <summary>
        /// A BookableFrom year of 1900 or earlier is treated as unset. The comparison uses
        /// DateTime.Now including time of day, unlike the date-only course start check.
        /// </summary>
        public static bool HasRegistrationNotBegun(this CourseStatus summary)
        {
            if (summary.BookableFrom != null && summary.BookableFrom.Value.Year > 1900 && DateTime.Now < summary.BookableFrom)
                return true;
            return false;
        }

        /// <summary>
        /// Mirrors HasRegistrationNotBegun: unset or pre-1901 BookableTo never expires, and a set
        /// one expires once the current moment passes it.
        /// </summary>
        public static bool HasRegistrationDeadlineExpired(this CourseStatus summary)
        {
            if (summary.BookableTo != null && summary.BookableTo.Value.Year > 1900 && summary.BookableTo < DateTime.Now)
                return true;
            return false;
        }

        /// <summary>
        /// Priority defaults to 1 when no order is given.
        /// </summary>
        public static void AddError(this List<Reason> errorList, string errorCode, string errorMessage, int? order = 1, string field = null)
        {
            errorList.Add(new Reason { ErrorCode = errorCode, Message = errorMessage, FieldName = field, Priority = order });
        }

        /// <summary>
        /// The attendant's AlternateFeeGroup is matched by name against the course's groups,
        /// ignoring case, and the first match wins. A missing course, empty group list or empty
        /// attendant group yields false, as does an unmatched name.
        /// </summary>
        public static bool IsChild(this CourseDetails course, Attendant att)
        {
            if (course == null || course.AlternateFeeGroups.IsNullOrEmpty() || att.AlternateFeeGroup.IsNullOrEmpty())
                return false;
            AlternateFeeGroup group = course.AlternateFeeGroups.FirstOrDefault(x => att.AlternateFeeGroup.ToUpperSafe() == x.Name.ToUpperSafe());
            if (group == null)
                return false;
            return group.Condition == FeeCondition.Child || group.Condition == FeeCondition.FirstChild;
        }

        /// <summary>
        /// Null becomes an empty string, so the case-insensitive name comparison in IsChild never
        /// calls ToUpper on null.
        /// </summary>
        private static string ToUpperSafe(this string input)
        {
            if (input == null)
                return string.Empty;
            return input.ToUpper();
        }

        /// <summary>
        /// Tries the full culture key first, then the part before the first '-'. For example
        /// "de-CH" falls back to "de". Returns null when neither key is present.
        /// </summary>
        private static LocalizedContents GetLocalizedContents(CourseDetails course, string culture)
        {
            if (string.IsNullOrWhiteSpace(culture))
                return null;

            LocalizedContents localized;

            if (course.LocalizedContents.TryGetValue(culture, out localized))
                return localized;

            culture = culture.Split(new[] { '-' })[0];
            if (course.LocalizedContents.TryGetValue(culture, out localized))
                return localized;

            return null;
        }

        public static void LocalizeContents(this CourseDetails course, string culture)
        {
            if (course == null || course.LocalizedContents == null || string.IsNullOrWhiteSpace(culture))
                return;

            var localized = GetLocalizedContents(course, culture);
            if (localized == null)
                return;

            // When RemoveUnlocalizedContents is true, every field below is overwritten even with
            // blank localized values, which clears untranslated text. Otherwise only non-blank
            // localized values replace the course's own.
            bool r = localized.RemoveUnlocalizedContents.GetValueOrDefault(false);

            if (!string.IsNullOrWhiteSpace(localized.Title) || r)
                course.Title = localized.Title;
            if (!string.IsNullOrWhiteSpace(localized.SubTitle) || r)
                course.SubTitle = localized.SubTitle;
            if (!string.IsNullOrWhiteSpace(localized.SubTitle2) || r)
                course.SubTitle2 = localized.SubTitle2;
            if (!string.IsNullOrWhiteSpace(localized.Content) || r)
                course.Content = localized.Content;
            if (!string.IsNullOrWhiteSpace(localized.Material) || r)
                course.Material = localized.Material;
            if (!string.IsNullOrWhiteSpace(localized.Requirements) || r)
                course.Requirements = localized.Requirements;
            if (!string.IsNullOrWhiteSpace(localized.ExtraNote) || r)
                course.ExtraNote = localized.ExtraNote;
            if (!string.IsNullOrWhiteSpace(localized.CustomLecturerText) || r)
                course.CustomLecturerText = localized.CustomLecturerText;
            if (!string.IsNullOrWhiteSpace(localized.CustomDatesText) || r)
                course.CustomDatesText = localized.CustomDatesText;
            if (!string.IsNullOrWhiteSpace(localized.SupplementaryDatesText) || r)
                course.SupplementaryDatesText = localized.SupplementaryDatesText;
            if (!string.IsNullOrWhiteSpace(localized.CustomFeeText) || r)
                course.CustomFeeText = localized.CustomFeeText;
            if (!string.IsNullOrWhiteSpace(localized.SupplementaryFeeText) || r)
                course.SupplementaryFeeText = localized.SupplementaryFeeText;
            if (!string.IsNullOrWhiteSpace(localized.BookingNote) || r)
                course.BookingNote = localized.BookingNote;
            if (!string.IsNullOrWhiteSpace(localized.TargetGroupNote) || r)
                course.TargetGroupNote = localized.TargetGroupNote;
            if (!string.IsNullOrWhiteSpace(localized.Kind) || r)
                course.Kind = localized.Kind;
            if (!string.IsNullOrWhiteSpace(localized.PaymentAtLocation) || r)
                course.PaymentAtLocation = localized.PaymentAtLocation;
        }

        /// <summary>
        /// Names of every CourseDetails property typed List&lt;T&gt;, plus DynamicData, compared
        /// without regard to case. These are the properties GetPrunedCopy may null out.
        /// </summary>
        private static readonly HashSet<string> s_pruneFields = new HashSet<string>(typeof(CourseDetails).GetProperties()
            .Where(t => t.PropertyType.IsGenericType && t.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
            .Select(pi => pi.Name).Union(new[] { nameof(CourseDetails.DynamicData) }),
           StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a property name to a setter delegate. Shared by all calls and filled once, under
        /// its own lock.
        /// </summary>
        private static readonly Dictionary<string, Action<CourseDetails, object>> s_settersCache = new Dictionary<string, Action<CourseDetails, object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Clones the course, then sets each prunable property not named in keepFields to null on
        /// the copy only. Names in keepFields match ignoring case, so "dynamicdata" keeps
        /// DynamicData. A null keepFields prunes all of them.
        /// </summary>
        public static CourseDetails GetPrunedCopy(this CourseDetails course, IEnumerable<string> keepFields = null)
        {
            if (course == null)
                return null;

            var copy = course.Clone();
            // The setter cache is filled lazily the first time a copy is pruned. Calls running
            // concurrently on an empty cache wait until one of them has filled it.
            lock (s_settersCache)
            {
                if (s_settersCache.Count == 0)
                    foreach (PropertyInfo pi in typeof(CourseDetails).GetProperties().Where(x => s_pruneFields.Contains(x.Name)))
                        s_settersCache[pi.Name] = ReflectionHelper.MakeSetterDelegate<CourseDetails>(pi);
            }

            // Names without a cached setter are skipped.
            foreach (string key in s_pruneFields.Except(keepFields ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase))
                if (s_settersCache.TryGetValue(key, out var method))
                    method(copy, null);

            return copy;
        }

        /// <summary>
        /// Marker text that stands in for commas inside tags.
        /// </summary>
        private const string ESCAPE_KOMMA = "$$KOMMA";
        public static string EscapeTag(this string tag)
        {
            return tag?.Replace(",", ESCAPE_KOMMA);
        }

        public static string UnescapeTag(this string tag)
        {
            return tag?.Replace(ESCAPE_KOMMA, ",");
        }
    }
}
