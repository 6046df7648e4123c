/*
 * Sets up one fully equipped LISSY course and checks that the course repository's details read it
 * back. InsertCourse writes the course row and its web, fee, date, lecturer and category rows, all
 * keyed off kursId. RegistrationTests reuses it, with smaller seat limits, so the ids and prices
 * it derives are relied on there too. The test also adds a bare second course so it can check the
 * cancelled flag and that a lookup returns only the requested id.
 */
using System;
using System.Linq;
using cyvivan.Connect.LISSY;
using Xunit;

namespace Backend.Tests.Lissy
{
    /// <summary>Job 17 (course lookup): LISSY course details through the CourseDetails templates.</summary>
    [Collection(TestDatabases.Lissy)]
    public class CourseTests
    {
        /// <summary>A course with web data, two fee lines (one neutral), dates, a lecturer and a category.</summary>
        internal static void InsertCourse(LissyDatabase lissy, int kursId = 500, short tnMax = 12, short tnIst = 3)
        {
            // TN_MAX and TN_IST come from the parameters, so callers can choose how many seats are
            // free. The defaults of 12 and 3 leave nine free.
            lissy.Exec("insert into KURS (KURS_ID, KNR, PERIODE, TITEL1, TITEL2, STATUS, TN_MIN, TN_MAX, TN_IST, TN_WL, BEGINN_D, ENDE_D, ERTRAGSGRUPPE) " +
                       "values (@kursId, '241-100', '2030H', 'Spanisch A1', 'Grundstufe', 'geplant', 5, @tnMax, @tnIst, 0, '2030-09-02', '2030-09-09', 'Allgemein')",
                new { kursId, tnMax, tnIst });
            lissy.Exec("insert into WEB (web_id, sid, freigabe, anmeldung, titel) values (@kursId, @kursId, 'J', 'J', 'Spanisch für Anfänger')", new { kursId });
            // Fee template 10 is an ordinary charge and 11 is neutral ('J'); the details test
            // expects only template 10 in Fees.
            lissy.Exec("insert into ERTRAG (ERTRAG_ID, ERTRAG_BEZ, ERTRAG_TYP, ertrag_neutral, ERTRAG_AKTIV) values (10, 'Kursgebühr', 'G', 'N', 'J'), (11, 'Verrechnung', 'G', 'J', 'J')");
            // Line ids are kursId * 10 + 1 and + 2, so the default course 500 gets 5001 and 5002;
            // registration tests assert 5001 and add their own line as 5003.
            lissy.Exec("insert into ERTRAG2KURS (ERTRAG2KURS_ID, KURS_ID, ERTRAG_ID, PREIS, EBAS, STATUS, LFD) values (@a, @kursId, 10, 60, 2, 'Zugeordnet', 1), (@b, @kursId, 11, 5, 1, 'Zugeordnet', 2)",
                new { kursId, a = kursId * 10 + 1, b = kursId * 10 + 2 });
            // Two evening dates a week apart, matching BEGINN_D and ENDE_D; only the second has a
            // pause.
            lissy.Exec("insert into TERMINE (ID, SID, [START], [END], PAUSE) values (@a, @kursId, '2030-09-02 18:00', '2030-09-02 19:30', 0), (@b, @kursId, '2030-09-09 18:00', '2030-09-09 19:30', 15)",
                new { kursId, a = kursId * 10 + 1, b = kursId * 10 + 2 });
            // The lecturer id, its address id and its link id all equal kursId, so the lecturer
            // assertion on "500" holds whichever of them the repository exposes.
            lissy.Exec("insert into DOZENTEN_DATA (DOZENT_ID) values (@kursId)", new { kursId });
            lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, DOZENT_ID, VORNAME, NAME) values (@kursId, @kursId, 'Jorge', 'López')", new { kursId });
            lissy.Exec("insert into DOZENT2KURS (DOZENT2KURS_ID, KURS_ID, DOZENT_ID, STATUS, HAUPT) values (@kursId, @kursId, @kursId, 'Zugeordnet', 'J')", new { kursId });
            lissy.Exec("insert into KAT2OBJ (ID, KAT_ID, SID) values (@kursId, 7, @kursId)", new { kursId });
        }

        [Fact]
        public void CourseDetailsCarryTheCourseWebFeeDateLecturerAndCategoryRows()
        {
            using (var lissy = new LissyDatabase())
            {
                InsertCourse(lissy);
                // A minimal second course whose STATUS is 'abgesagt'; it must stay out of the
                // result for "500" and come back as cancelled when asked for directly.
                lissy.Exec("insert into KURS (KURS_ID, KNR, PERIODE, TITEL1, STATUS) values (501, '241-101', '2030H', 'Other', 'abgesagt')");
                var repository = new CourseRepository { ConfigurationManager = lissy.ConfigManager, State = lissy.State };

                var courses = repository.GetCourseDetails(lissy.Db, new[] { "500" });

                var course = Assert.Single(courses);
                Assert.Equal("500", course.CourseId);
                Assert.Equal("241-100", course.CourseNumber);
                Assert.Equal("Spanisch für Anfänger", course.Title);
                Assert.Equal("Grundstufe", course.SubTitle);
                Assert.False(course.Cancelled);
                Assert.Equal(12, course.MaxAttend);
                Assert.Equal(3, course.CurAttend);
                Assert.True(course.Visible);
                Assert.Equal(new DateTime(2030, 9, 2), course.StartDate);
                // 120 is the charged line's PREIS 60 times EBAS 2; the neutral line (5 × 1) does
                // not count toward it.
                Assert.Equal(120m, course.RegularFee);
                var fee = Assert.Single(course.Fees);
                Assert.Equal("Kursgebühr", fee.Description);
                Assert.Equal("10", fee.FeeTemplateId);
                // The dates are expected in chronological order.
                Assert.Equal(new DateTime?[] { new DateTime(2030, 9, 2, 18, 0, 0), new DateTime(2030, 9, 9, 18, 0, 0) }, course.Dates.Select(d => d.StartDate));
                var lecturer = Assert.Single(course.Lecturers);
                Assert.Equal("López", lecturer.LastName);
                Assert.Equal("500", lecturer.Id.LocalId);
                Assert.Equal(new[] { "7" }, course.CategoryIds);

                var cancelled = Assert.Single(repository.GetCourseDetails(lissy.Db, new[] { "501" }));
                Assert.True(cancelled.Cancelled);
            }
        }
    }
}
