/*
 * Maps course data in both directions between the KURS, INHALT, TERMINE and WEB records and the
 * service-model types CourseStatus, CourseSummary, CourseDetails and CourseDate. The read side
 * fills status objects from a KURS, and ToCourseSummary reuses PopulateCourseStatus for the shared
 * fields. The write side copies CourseDetails and CourseDate values onto the records and converts
 * dates with ToLocalTime. The two status builders decide cancellation differently:
 * PopulateCourseStatus treats any STATUS other than exactly "geplant" as cancelled, while
 * GetCourseStatus treats only a STATUS starting with "a" or "A" as cancelled.
 */
using System;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
	public static class CourseMapping
	{
		public static CourseStatus PopulateCourseStatus(this CourseStatus target, KURS src)
		{
			target.CourseId = src.Id.ToString();
			target.CurAttend = StringHelper.ToInt(src.TN_IST);
			target.WaitingList = StringHelper.ToInt(src.TN_WL);
			target.MinAttend = StringHelper.ToInt(src.TN_MIN);
			target.MaxAttend = StringHelper.ToInt(src.TN_MAX);
			// The comparison is ordinal and case-sensitive, so a null or differently cased STATUS
			// also counts as cancelled.
			target.Cancelled = src.STATUS != "geplant";

			// Booking, visibility and highlight are not read from the KURS; every call resets them
			// to bookable, visible, not highlighted and without date windows, overwriting any
			// earlier values on target.
			target.Bookable = BookableEnum.Bookable;
			target.BookableFrom = null;
			target.BookableTo = null;
			target.Visible = true;
			target.VisibleFrom = null;
			target.VisibleTo = null;
			target.IsHighlight = false;
			target.IsHighlightFrom = null;
			target.IsHighlightTo = null;
			target.HighlightWeight = null;

			return target;
		}

		public static void PopulateFromCourseDetails(this KURS target, CourseDetails src, bool ignoreDates = false)
		{
			target.PERIODE = src.Period;
			target.KNR = src.CourseNumber;
			target.TITEL1 = src.Title.Truncate(248);
			target.TITEL2 = src.SubTitle.Truncate(248);
			target.ZUSATZ = src.SubTitle2.Truncate(248);
			target.TN_MIN = StringHelper.ToShort(src.MinAttend);
			target.TN_MAX = StringHelper.ToShort(src.MaxAttend);
			target.ALTER_VON = StringHelper.ToDecimal(src.MinAge);
			target.ALTER_BIS = StringHelper.ToDecimal(src.MaxAge);
			// With ignoreDates set, the four date fields keep their current values. Otherwise a
			// null StartDate or EndDate clears them, because the null-conditional call yields
			// null. The date field and the time field of each pair receive the same local value.
			if (!ignoreDates)
			{
				target.BEGINN_D = src.StartDate?.ToLocalTime();
				target.BEGINN_U = src.StartDate?.ToLocalTime();
				target.ENDE_D = src.EndDate?.ToLocalTime();
				target.ENDE_U = src.EndDate?.ToLocalTime();
			}
		}

		public static void PopulateFromCourseDetails(this INHALT inhalt, CourseDetails src)
		{
			// VALUE holds the content converted to RTF, and VALUE2 holds the unchanged text.
			inhalt.VALUE = src.Content.ToRtf();
			inhalt.VALUE2 = src.Content;
		}

		public static void PopulateFromCourseDate(this TERMINE t, CourseDate date)
		{
			t.PAUSE = date.BreakTime;

			// START and END are only touched when HasRealValue accepts the date; otherwise the
			// stored value is kept, while PAUSE above is always overwritten.
			if (date.StartDate.HasRealValue())
			{
				t.START = date.StartDate?.ToLocalTime();

				// I don't know why this is, but for some reason the time is not set in the legacy-mode
				// So we need to hack about here and set it manually
				if (date.StartTime != null && t.START?.Hour == 0 && t.START?.Minute == 0)
				{
					// Example: a converted start of 00:00 with StartTime 18:30 becomes 18:30 on
					// the same day. Seconds of StartTime are not added, and a start that is not at
					// midnight is left alone.
					t.START = t.START.Value.AddHours(date.StartTime.Value.Hour).AddMinutes(date.StartTime.Value.Minute);
				}
			}

			if (date.EndDate.HasRealValue())
			{
				t.END = date.EndDate?.ToLocalTime();

				// I don't know why this is, but for some reason the time is not set in the legacy-mode
				// So we need to hack about here and set it manually
				if (date.EndTime != null && t.END?.Hour == 0 && t.END?.Minute == 0)
				{
					t.END = t.END.Value.AddHours(date.EndTime.Value.Hour).AddMinutes(date.EndTime.Value.Minute);
				}
			}
		}

		public static void PopulateFromCourseDetails(this WEB web, CourseDetails src)
		{
			web.freigabe = src.Visible.ToJN();
			web.anzeige_von = src.VisibleFrom;
			web.anzeige_bis = src.VisibleTo;
			web.anmeldung = (src.Bookable == BookableEnum.Bookable).ToJN();
			web.anmeldung_ab = src.BookableFrom;
			web.anmeldung_bis = src.BookableTo;
			web.termintext = src.CustomDatesText;
			web.hinweis = src.BookingNote;
			web.gebuehrtext = src.SupplementaryFeeText;
			web.beschreibung = src.ExtraNote;
			web.dozententext = src.CustomLecturerText;
			web.raumtext = src.CustomVenueText;

			// The encrypted JSON in DynamicData under "OnlineAccess_crypt" is decrypted, parsed
			// and also stored back on src.OnlineAccess before the webinar fields are copied. Any
			// exception from decrypting or parsing is swallowed, leaving the webinar fields as
			// they were.
			if (src.DynamicData != null &&
				src.DynamicData.TryGetValue("OnlineAccess_crypt", out var onlineAccessObj))
				if (onlineAccessObj is string encSrc && !string.IsNullOrEmpty(encSrc))
					try
					{
						src.OnlineAccess =
							EncryptionHelper.DecryptString(encSrc).FromJson<CourseOnlineAccessData>();

						if (src.OnlineAccess != null)
						{
							web.webinar_link = src.OnlineAccess.Url;
							web.webinar_meetingid = src.OnlineAccess.MeetingId;
							web.webinar_passwort = src.OnlineAccess.Password;
							web.webinar_rufnummer = src.OnlineAccess.Phone;
							web.webinar_tncode = src.OnlineAccess.AccessCode;
							web.webinar_software = src.OnlineAccess.Provider;
						}
					}
					catch (Exception)
					{
					}
		}

		public static CourseSummary ToCourseSummary(this KURS kurs)
		{
			var status = new CourseSummary();

			// CourseSummary is used as a CourseStatus here, so it receives the id, the attendance
			// counts and the fixed bookable and visible defaults before the summary-only fields
			// are set.
			status.PopulateCourseStatus(kurs);

			status.CourseNumber = kurs.KNR;
			status.Period = kurs.PERIODE;
			status.Title = kurs.TITEL1;
			status.SubTitle = kurs.TITEL2;
			status.CourseType = kurs.KENNUNG;
			status.StartDate = kurs.BEGINN_D;
			status.EndDate = kurs.ENDE_D;

			return status;
		}

		public static CourseStatus GetCourseStatus(this KURS kurs)
		{
			// Null counts become 0, and a null STATUS is not cancelled. No booking or visibility
			// fields are set here, unlike in PopulateCourseStatus.
			return new CourseStatus
			{
				CourseId = kurs.Id.ToString(),
				Cancelled = kurs.STATUS?.ToLower().StartsWith("a") == true,
				CurAttend = (int) (kurs.TN_IST ?? 0),
				WaitingList = (int) (kurs.TN_WL ?? 0),
				MinAttend = (int) (kurs.TN_MIN ?? 0),
				MaxAttend = (int) (kurs.TN_MAX ?? 0)
			};
		}
	}
}
