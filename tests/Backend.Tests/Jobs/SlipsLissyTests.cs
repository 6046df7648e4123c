/*
 * Runs reports, attendance and lecturer-document requests against a running service on a freshly
 * created CreateLissy database. LissySlipsHost points both the report layout directory (LLDir) and
 * the document archive (LissyOleDirUnc) at one temporary folder, creates it while the settings are
 * built and deletes it recursively on disposal. SlipsLissyTests shares that host, and SeedCourse
 * derives every seeded id from one number so each test's course, date, lecturer, assignment and
 * registrations stay apart. Report tests read layout files from that folder, the attendance test
 * saves the same course date twice and checks the stored status, and the document test files a
 * contract and an upload for one assignment, then approves the contract.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>A running LISSY service whose report layouts (LLDir) and document archive (LissyOleDirUnc) are a folder of its own.</summary>
    public sealed class LissySlipsHost : BookingJobHost, IDisposable
    {
        /// <summary>
        /// Static, so the configure lambda and the tests reach the same path; a new Guid keeps
        /// separate runs from sharing a folder.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "cyvivan-slips-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// PromotionalUseStrategy None replaces the account options for this database, and both
        /// folder settings point at Dir.
        /// </summary>
        public LissySlipsHost() : base(TestDatabases.CreateLissy(), configure: s =>
        {
            // The folder is created when the settings are built, so the layout files written by
            // the tests have a place to go.
            Directory.CreateDirectory(Dir);
            s.UserAccountOptions = new UserAccountOptions { PromotionalUseStrategy = PromotionalUseStrategy.None };
            s.NotificationOptions.LLDir = Dir;
            s.NotificationOptions.LissyOleDirUnc = Dir;
        }) { }

        /// <summary>
        /// Because the class re-implements IDisposable, disposal through the interface reaches this
        /// method: the base host is disposed first, then the folder and all its files are deleted.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>Reports, attendance and document exchange (jobs 13, 34, 40) on a running LISSY service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class SlipsLissyTests : IClassFixture<LissySlipsHost>
    {
        private readonly LissySlipsHost _host;

        public SlipsLissyTests(LissySlipsHost host)
        {
            _host = host;
        }

        /// <summary>Course id with a date (id*10+1), a lecturer (address id) assigned to it (assignment id), and two registrations (id+1, id+2).</summary>
        private GlobalId SeedCourse(int id)
        {
            // Example for id 3401: the course date is 34011, and the registrations are 3402 and
            // 3403 for participants 1 and 2.
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (@id, @knr, 'Aquarell', 'geplant', 10, 2, 0, '2030-03-02')", new { id, knr = "301-" + id });
                // A single course date from 18:00 to 19:30 with no pause; Job34 refers to it as
                // id*10+1.
                db.ExecuteSql("insert into TERMINE (ID, SID, [START], [END], PAUSE) values (@tid, @id, '2030-03-02 18:00', '2030-03-02 19:30', 0)", new { id, tid = id * 10 + 1 });
                db.ExecuteSql("insert into DOZENTEN_DATA (DOZENT_ID) values (@id)", new { id });
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, DOZENT_ID, VORNAME, NAME) values (@id, @id, 'Lena', 'Lehrer')", new { id });
                // The lecturer, address and assignment ids all equal the seed id, so the returned
                // GlobalId names the lecturer assigned to this course.
                db.ExecuteSql("insert into DOZENT2KURS (DOZENT2KURS_ID, KURS_ID, DOZENT_ID, STATUS, HAUPT) values (@id, @id, @id, 'Zugeordnet', 'J')", new { id });
                db.ExecuteSql("insert into ANMELDUNG (ANMELD_ID, KURS_ID, TEILN_ID, STATUS) values (@a, @id, 1, 'Angemeldet'), (@b, @id, 2, 'Angemeldet')", new { id, a = id + 1, b = id + 2 });
            }
            // Only the lecturer's id is returned; callers build the course id themselves with
            // BookingJobHost.Course(id).
            return new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, id.ToString());
        }

        /// <summary>Job 13: the admin lists and reads the reports; one imported with PostReportFile is found right away.</summary>
        [Fact]
        public void Job13_AdminListsAndReadsReportsReleasedToLecturersOnly()
        {
            // Layout files named after REP_DATEI and REP_FORTYP, one for the seeded report and one
            // for the report imported later.
            File.WriteAllText(Path.Combine(LissySlipsHost.Dir, "kursblatt.lst"), "Kursblatt");
            File.WriteAllText(Path.Combine(LissySlipsHost.Dir, "aushang.lst"), "Aushang");
            using (var db = _host.Open())
            {
                // Seeds the report id counter at 1400, so the report imported below is expected
                // under id 1401.
                db.ExecuteSql("insert into NEXTREPID (ID) values (1400)");
                // REP_SELVAR holds three lines separated by CR LF as the filter definition for the
                // @WHERE placeholder in REP_SELECT.
                db.ExecuteSql("insert into REP (REP_ID, REP_FLABEL, REP_DATEI, REP_FORTYP, REP_SELECT, REP_SELVAR, REP_WEBFREIGABE, REP_AKTIV, REP_NOTRANSLATOR) values (1301, 'Kursblatt', 'kursblatt', 'lst', 'select KURS.KNR from KURS @WHERE', @filter, 'J', 'J', 'J')",
                    new { filter = "KURS_ID\r\nKURS.KURS_ID\r\nN" });
                // Grants the group dozenten a right on report 1301; the listing below must show
                // Lecturer as the report's only role.
                db.ExecuteSql("insert into BGRP (BGRP_ID, BGRP_BEZ) values (1301, 'dozenten')");
                db.ExecuteSql("insert into BGRP_REP_RECHT (BGRP_ID, REP_ID, RECHT_ID) values (1301, 1301, 5)");
            }

            // Exactly one template is listed, because the second report is not imported until
            // after this call.
            var listed = _host.Call(new AllReportTemplates { Culture = "de-DE" }).Templates;
            var read = _host.Call(new GetReportTemplate { ReportId = "1301" }).Template;

            Assert.Equal(UserAccountRole.Lecturer, Assert.Single(Assert.Single(listed).Roles));
            Assert.Equal("Kursblatt", read.Name);

            var xml = "<Listen><Liste><REP_FLABEL>Aushang</REP_FLABEL><REP_DATEI>aushang</REP_DATEI><REP_FORTYP>lst</REP_FORTYP><REP_SELECT>select KURS.KNR from KURS</REP_SELECT><REP_WEBFREIGABE>J</REP_WEBFREIGABE><REP_AKTIV>J</REP_AKTIV><REP_NOTRANSLATOR>J</REP_NOTRANSLATOR></Liste></Listen>";
            // ReportId "0" imports a new report from the UTF-8 XML, sent as Base64.
            _host.Call<PostReportFileResponse>(new PostReportFile { ReportId = "0", FileName = "Aushang.xml", Content64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml)) });
            // The imported report is read back under 1401, the id that follows the seeded counter
            // value.
            Assert.Equal("select KURS.KNR from KURS", _host.Call(new GetReportTemplate { ReportId = "1401" }).Template.SqlMain);
        }

        [Fact]
        public void Job34_AttendanceOfACourseDateIsStoredInTheOneCharacterStatus()
        {
            var lecturer = SeedCourse(3401);
            // A lecturer session for the seeded lecturer, valid for one hour.
            var session = new SessionData { SessionId = JwtHelper.CreateLecturerSession(lecturer, BookingJobHost.Vendor, DateTime.Now.AddHours(1), "lena@example.org", "web") };
            // Each save marks registration 3402 present and sets 3403 to the given type, with a
            // reason longer than 60 characters.
            void Save(AttendanceType second) => _host.Call(new SaveCourseAttendance
            {
                Session = session,
                CourseDateAttendances = new CourseDateAttendances
                {
                    CourseId = BookingJobHost.Course(3401), CourseDateId = 34011,
                    AttendanceDetails = new Dictionary<int, Attendance>
                    {
                        [3402] = new Attendance { AttendanceType = AttendanceType.Present },
                        [3403] = new Attendance { AttendanceType = second, Reason = new AttendanceReason { Code = "K", Name = "Krankmeldung mit ärztlichem Attest, am ersten Kurstag nach der Erkrankung vorgelegt" } },
                    }
                }
            });

            // The course date is saved twice, so the stored rows must hold the second save's
            // statuses, not the first's.
            Save(AttendanceType.AbsentExcused);
            Save(AttendanceType.Absent);

            using (var db = _host.Open())
            {
                // Rows are sorted by SID so they line up with the registration ids 3402 and 3403.
                var rows = db.Select<cyvivan.Connect.LISSY.OBJ2TERMIN>(x => x.TID == 34011).OrderBy(x => x.SID).ToList();
                Assert.Equal(new[] { (3402, "A"), (3403, "U") }, rows.Select(x => (x.SID, x.ANW_STATUS)));
                // The reason sent is longer than 60 characters, and the stored ANW_TEXT has
                // exactly 60.
                Assert.Equal(60, rows[1].ANW_TEXT.Length);
            }
        }

        /// <summary>
        /// LISSY's contracts are VERTRAG rows that share their id with the document (OLELOG) filed for the lecturer's
        /// assignment in the lecturers' documents folder; the lecturer's uploads in the course are documents of the
        /// assignment beside it.
        /// </summary>
        [Fact]
        public void Job40_UploadIsListedBesideTheContractWhichIsApproved()
        {
            var lecturer = SeedCourse(4001);
            var course = BookingJobHost.Course(4001);
            // Minimal bytes that start like a PDF, used both for the contract on disk and for the
            // upload.
            var pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
            // The contract lies under DocumentsDir in DOZ/4001, beside the folder where the
            // assignment's documents are expected.
            var contract = Path.Combine(_host.DocumentsDir, "DOZ", "4001", "Vertrag-4001.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(contract));
            File.WriteAllBytes(contract, pdf);
            using (var db = _host.Open())
            {
                // OLELOG and VERTRAG share id 4005, which links the filed document to its contract
                // row; SID 4001 ties it to the assignment.
                db.ExecuteSql("insert into OLELOG (OLELOG_ID, SID, DATUM, NAME) values (4005, 4001, @now, @contract)", new { now = DateTime.Now, contract });
                db.ExecuteSql("insert into VERTRAG (ID, DRUCK_DATUM, NUMMER, OLE_DATEI) values (4005, @now, 'V-4001', @contract)", new { now = DateTime.Now, contract });
            }
            var admin = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Admin);

            // The admin uploads a document for the lecturer within the course, so it belongs to
            // the same assignment as the contract.
            var uploaded = _host.Call(new UploadDocument { Session = admin, Filename = "Lebenslauf.pdf", Filedata = Convert.ToBase64String(pdf), OwnerType = OwnerType.Lecturer, OwnerId = lecturer, ContextId = course }).Document;
            var listed = _host.Call(new ListDocuments { Session = admin, OwnerType = OwnerType.Lecturer, OwnerId = lecturer, ContextId = course }).Documents;
            // Approval runs under an Hp-role session, and the document is picked from the listing
            // by the contract's file name.
            _host.Call(new ApproveDocument
            {
                Session = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Hp), DocumentId = listed.Single(x => x.Name == "Vertrag-4001.pdf").Id, OwnerId = lecturer,
                Header = "Honorarvertrag", ActionKind = ApproveDocumentAction.Approve, ActionParams = new Dictionary<string, object> { ["CourseId"] = course.ToString() },
            });

            // Both the upload and the contract are listed; names are sorted before comparing.
            Assert.Equal(new[] { "Lebenslauf.pdf", "Vertrag-4001.pdf" }, listed.Select(x => x.Name).OrderBy(x => x));
            Assert.Contains(uploaded.Id, listed.Select(x => x.Id));
            // Approving the contract must set ANGENOMMEN_DATUM on its VERTRAG row.
            using (var db = _host.Open())
                Assert.NotNull(db.Scalar<DateTime?>("select ANGENOMMEN_DATUM from VERTRAG where ID = 4005"));
        }
    }
}
