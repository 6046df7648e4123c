using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// The jobs that read the Privoria SQL templates (jobs.md 15-18, 34, 37, 43, 44), as the web platform calls them on a
    /// running Privoria service; where a job exports, the test plays the platform on the private broker. Each test makes
    /// its two courses (numbers P&lt;n&gt;1, P&lt;n&gt;2, venues n1, n2).
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class PrivoriaTemplateJobTests : IClassFixture<PrivoriaTemplateJobTests.Host>
    {
        /// <summary>
        /// Class fixture, so xUnit creates it once and every test in the class shares its database;
        /// enableMq gives the export tests a queue to talk to.
        /// </summary>
        public sealed class Host : BookingJobHost
        {
            public Host() : base(TestDatabases.CreatePrivoria("jobs_templates"), enableMq: true) { }
        }

        private readonly Host _host;

        public PrivoriaTemplateJobTests(Host host)
        {
            _host = host;
        }

        /// <summary>Two web courses, each at its venue with a date from 18:00 to 20:00 (times kept on Privoria's base day).</summary>
        private string[] Courses(int n)
        {
            // One connection serves both courses; each pass inserts a venue, a web-active course
            // at that venue, and one date row for the course.
            using (var db = _host.Open())
                for (var i = 1; i <= 2; i++)
                {
                    // For n = 15: i = 1 gives course P151 at venue 151 on 2030-09-01, and i = 2
                    // gives P152 at venue 152 on 2030-09-02. The date row's ID reuses the venue
                    // number, so the dates are 151 and 152, which
                    // SavesTheLecturersNoteOnACourseDate relies on.
                    var args = new
                    {
                        nr = $"P{n}{i}", venue = n * 10 + i, title = i == 1 ? "Töpfern" : "Spanisch A1", day = new DateTime(2030, 9, i),
                        beg = new DateTime(1899, 12, 30, 18, 0, 0), end = new DateTime(1899, 12, 30, 20, 0, 0), changed = new DateTime(2020, 1, 1),
                    };
                    db.ExecuteSql("insert into KURSORTE (NR, BEZ, STRASSE, ORT) values (@venue, 'VHS-Haus', 'Lindenstraße 5', '79098 Freiburg')", args);
                    // A fixed old change date, so the later update with the current time is a
                    // change the diff export can see.
                    db.ExecuteSql("insert into KURSE (NR, TITEL, ORT, InternetAktiv, BEARBDATUM) values (@nr, @title, @venue, 'J', @changed)", args);
                    db.ExecuteSql("insert into KURSTAGE (ID, KNR, DATUM, ZEIT_BEG, ZEIT_ENDE) values (@venue, @nr, @day, @beg, @end)", args);
                }
            // Returned in insert order, which is also the sort order the export assertions compare
            // against.
            return new[] { $"P{n}1", $"P{n}2" };
        }

        /// <summary>
        /// Session of staff member "1" of the test vendor, holding only the given roles.
        /// </summary>
        private static SessionData Staff(params UserAccountRole[] roles) =>
            BookingJobHost.Session(new GlobalId(BookingJobHost.Vendor, GlobalId.StafferType, "1"), roles);

        /// <summary>
        /// Builds a session from a lecturer token for the given lecturer id, valid for one hour.
        /// </summary>
        private static SessionData Lecturer(int id) => new SessionData
        {
            SessionId = JwtHelper.CreateLecturerSession(new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, id.ToString()), BookingJobHost.Vendor, DateTime.Now.AddHours(1), "lena", "web")
        };

        /// <summary>Sends an export request while playing the platform on the queue; the platform's packages.</summary>
        private List<T> Export<T>(ServiceStack.IReturn<T> request, string queue, Func<List<T>, object> answer) where T : ExportResponseBase
        {
            using (var platform = new CoursesTests.Platform(queue))
            {
                // Not Call: the contact export ends with an error after the platform's answer (see ExportsTheNewsletterContacts).
                var call = Task.Run(() => _host.Send(request));
                // Receives what the service publishes and replies with the object built by answer;
                // the first tuple element is not used.
                var (_, packages) = platform.Import(answer);
                call.Wait();
                return packages;
            }
        }

        /// <summary>Job 15: full, diff and status export of the courses, with their dates and venues, to the platform.</summary>
        [Fact]
        public void ExportsTheCoursesFullThenTheChangedOnes()
        {
            // Courses of other tests sit in the same database, so the local Export keeps only this
            // test's ids, counts a package without course details as empty, and orders by id.
            var courses = Courses(15);
            List<CourseDetails> Export(ServiceStack.IReturn<CourseExportResponse> request) =>
                this.Export(request, "mq:ExportResponseV2.inq", _ => new CourseImportApiResponse { Success = true })
                    .SelectMany(p => p.CourseDetails ?? new List<CourseDetails>()).Where(c => courses.Contains(c.CourseId)).OrderBy(c => c.CourseId).ToList();

            var full = Export(new FullExport { ToMqServer = true, ExportCourses = true, ExportVenues = true });
            Assert.Equal(courses, full.Select(c => c.CourseId));
            // The date and the 18:00 time stored on the base day are combined into one start time.
            Assert.Equal(new DateTime(2030, 9, 1, 18, 0, 0), full[0].Dates.Single().StartDate);
            Assert.Equal("VHS-Haus", full[1].Venues.Single().Name);
            // The full export recorded no hashes, so the status export sends both courses.
            Assert.Equal(new[] { "P151:update", "P152:update" }, Export(new DiffStatusExport { ToMqServer = true }).Select(c => c.CourseId + ":" + c.DbChangeAction));

            // P152 changed after the export and P153 is new; P151 leaves the web selection.
            Thread.Sleep(1100);
            // The pause above puts these changes more than a second after the export.
            using (var db = _host.Open())
            {
                db.ExecuteSql("update KURSE set TITEL = 'Spanisch A2', BEARBDATUM = @now where NR = 'P152'", new { now = DateTime.Now });
                // P153 is a new course with no venue and no date.
                db.ExecuteSql("insert into KURSE (NR, TITEL, InternetAktiv) values ('P153', 'Aquarell', 'J')");
                // Setting InternetAktiv to 'N' takes P151 out of the web selection, so the diff
                // reports it as a delete.
                db.ExecuteSql("update KURSE set InternetAktiv = 'N' where NR = 'P151'");
            }
            // The local Export captured this variable, not its value, so widening it lets the new
            // P153 pass its filter.
            courses = new[] { "P151", "P152", "P153" };
            Assert.Equal(new[] { "P151:delete", "P152:update", "P153:insert" },
                Export(new DiffExport { ToMqServer = true, ExportCourses = true }).Select(c => c.CourseId + ":" + c.DbChangeAction));
            // After the diff export, only P152 and P153 keep rows in the change table; P151 is
            // gone after its delete.
            using (var db = _host.Open())
                Assert.Equal(new[] { "P152", "P153" }, db.Column<string>("select SID from ITEM_WEB_CHANGES where TABLENAME = 'CourseDetails' and SID like 'P15%' order by SID"));
        }

        /// <summary>Job 16: a lecturer's uploaded picture goes to the platform with the full export, and after a change with the diff export.</summary>
        [Fact]
        public void ExportsTheUploadedLecturerPicture()
        {
            // The picture is saved by an admin for lecturer 1601; the saved container supplies the
            // ImageId that the exports are matched on.
            var admin = Staff(UserAccountRole.Admin);
            var lecturer = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "1601");
            var saved = _host.Call(new SaveImage
            {
                Session = admin, OwnerId = lecturer,
                ImageContainer = new ImageContainer { OwnerType = OwnerType.Lecturer, DbChangeAction = DbChangeAction.insert, ImageData64 = RedPng, Title = "Lena Lehrer", SID = lecturer },
            }).ImageContainer;
            // The cast selects the generic Export for image responses; Assert.Single fails if the
            // saved image is missing or appears twice.
            ImageContainer Export(ImageExportRequestBase request) => Assert.Single(this.Export((ServiceStack.IReturn<ImageExportResponse>)request, "images",
                images => new ImageImportApiResponse { Success = true }).Select(p => p.ImageContainer).Where(i => i.ImageId == saved.ImageId));

            var exported = Export(new FullImageExport { ToMqServer = true });
            Assert.Equal("1601", exported.SID.LocalId);
            Assert.Equal(OwnerType.Lecturer, exported.OwnerType);

            Thread.Sleep(1100);
            // Saving the same container again, marked as an update, is the change the diff image
            // export has to pick up.
            saved.DbChangeAction = DbChangeAction.update;
            _host.Call(new SaveImage { Session = admin, OwnerId = lecturer, ImageContainer = saved });
            Assert.Equal(DbChangeAction.update, Export(new DiffImageExport { ToMqServer = true }).DbChangeAction);
        }

        /// <summary>
        /// Base64 image data used as the uploaded picture.
        /// </summary>
        private const string RedPng = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGM4IScHRAwQCgAfJgQRoo8irwAAAABJRU5ErkJggg==";

        /// <summary>Job 17: a random web course, and the successor course of a registered participant.</summary>
        [Fact]
        public void LooksUpARandomCourseAndTheSuccessorOfARegistration()
        {
            var courses = Courses(17);
            using (var db = _host.Open())
            {
                // P171 becomes the predecessor of P172.
                db.ExecuteSql("update KURSE set VORG_KURS = 'P171' where NR = 'P172'");
                // Person 1701 gets a booking with status 'A' on the predecessor, so the lookup
                // finds P172 for that person.
                db.ExecuteSql("insert into BELEGUNG (ID, KNR, TNR, STATUS_1) values (1701, 'P171', 1701, 'A')");
            }
            // Builds the named lookup for course P172 and the given person.
            ConditionalCourseLookup Successor(int personId) => new ConditionalCourseLookup
            {
                Name = "CheckRegistrationToPredecessor",
                Parameters = new List<CourseQueryParam> { new CourseQueryParam { Name = "courseId", Value = "P172" }, new CourseQueryParam { Name = "personId", Value = personId } },
            };

            // Only checks that a course comes back, since the database also holds the courses of
            // other tests.
            Assert.NotNull(_host.Call(new GetRandomCourseDetails()).CourseDetails.CourseId);
            Assert.Equal("P172", Assert.Single(_host.Call(Successor(1701)).CourseDetails).CourseId);
            // Person 1702 has no booking; Send is used instead of Call because the service answers
            // with an error, whose text is then checked in LastBody.
            _host.Send(Successor(1702));
            Assert.Contains("does not return any data", _host.LastBody);
        }

        /// <summary>Job 18: the dates of the month at the courses' venues, and the venues with their number of courses.</summary>
        [Fact]
        public void ListsTheDatesAndVenuesOfAMonth()
        {
            Courses(18);
            // Venue ids 181 and 182 are the two venues created by Courses(18).
            var venues = new List<GlobalId> { new GlobalId(BookingJobHost.Vendor, GlobalId.VenuesType, "181"), new GlobalId(BookingJobHost.Vendor, GlobalId.VenuesType, "182") };

            var dates = _host.Call(new GetCourseDateDetails { From = new DateTime(2030, 9, 1), To = new DateTime(2030, 9, 30), VenueIds = venues, IncludeVenueDetails = true });
            // Venue ids come back in global form, so the suffix "-181" picks out this test's
            // venue, which has one course.
            var counts = _host.Call(new GetCourseVenues { From = new DateTime(2030, 9, 1), To = new DateTime(2030, 9, 30) }).Venues
                .Where(v => v.Venue["VenueId"].ToString().EndsWith("-181"));

            Assert.Equal(new[] { "2030-09-01 18:00:00", "2030-09-02 18:00:00" }, dates.Dates.Select(d => d["StartDate"].ToString()));
            Assert.Equal(new[] { "VHS-Haus", "VHS-Haus" }, dates.Venues.Select(v => v["Name"].ToString()));
            Assert.Equal(1, Assert.Single(counts).Count);
        }

        /// <summary>Job 34: the lecturer's note on a course date is saved and read back with the course's dates.</summary>
        [Fact]
        public void SavesTheLecturersNoteOnACourseDate()
        {
            // The first course is P341; its date has ID 341 through the venue number used in
            // Courses.
            var course = BookingJobHost.Course(Courses(34)[0]);

            // Saved as lecturer 3401; the read-back is keyed by date ID, hence read[341].
            var saved = _host.Call(new SaveCourseDateData { Session = Lecturer(3401), CourseId = course, DateId = 341, DateData = new Dictionary<string, object> { ["note"] = "Schürzen mitbringen" } });
            var read = _host.Call(new GetCourseDateData { Session = Lecturer(3401), CourseId = course }).DateData;

            Assert.Equal("Schürzen mitbringen", saved.DateData["note"].ToString());
            Assert.Equal("Schürzen mitbringen", read[341]["note"].ToString());
        }

        /// <summary>Job 37: the staff finds a participant by a part of the e-mail address and a course by a part of its title.</summary>
        [Fact]
        public void StaffSearchesPersonsAndCourses()
        {
            Courses(37);
            using (var db = _host.Open())
            {
                // Only Anna gets an e-mail row below, so the search by address finds exactly one
                // person.
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME) values (3701, 'Muster', 'Anna'), (3702, 'Berger', 'Tom')");
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (3701, '3701', 'T', 'E', 'anna.muster@example.org')");
            }
            var branch = Staff(UserAccountRole.Branch);

            var person = Assert.Single(_host.Call(new SearchPersons { Session = branch, SearchString = "anna.muster@" }).Content);
            // The lower-case fragment matches the title of P371 but not that of P372.
            var courses = _host.Call(new SearchCourses { Session = branch, SearchString = "töpf" }).Content.Select(c => c.CourseId);

            Assert.Equal("Muster", person.LastName);
            Assert.Equal("anna.muster@example.org", Assert.Single(person.ContactInformation).Value);
            Assert.Contains("P371", courses);
            Assert.DoesNotContain("P372", courses);
        }

        /// <summary>Job 43: the newsletter contacts to the platform, whose unsubscriber is applied; then the new contact by diff.</summary>
        [Fact]
        public void ExportsTheNewsletterContacts()
        {
            using (var db = _host.Open())
            {
                // Both persons have agreed to the newsletter since a fixed old date.
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME, Newsl_Erlaubt, Newsl_AnlDatum) values (4301, 'Muster', 'Anna', 'J', @old), (4302, 'Berger', 'Tom', 'J', @old)", new { old = new DateTime(2020, 1, 1) });
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (4301, '4301', 'T', 'E', 'anna43@example.org'), (4302, '4302', 'T', 'E', 'tom43@example.org')");
            }
            List<string> Export(ContactExportRequestBase request, params Unsubscriber[] unsubscribers) =>
                this.Export((ServiceStack.IReturn<ContactExportResponse>)request, "contacts", _ => new ContactImportApiResponse
                {
                    Success = true, LastUnsubscriberImportDate = DateTime.Now, Unsubscriber = unsubscribers.ToList(),
                }).Single().Contacts.Where(c => c.EMail.Contains("43@")).Select(c => c.ExternalId + ":" + c.EMail).OrderBy(c => c).ToList();

            // The full export sends both contacts; the reply names Tom as an unsubscriber, which
            // the service applies.
            Assert.Equal(new[] { "4301.T:anna43@example.org", "4302.T:tom43@example.org" },
                Export(new FullContactExport { ToMqServer = true }, new Unsubscriber { ExternalId = "4302.T", EMail = "tom43@example.org" }));
            _host.Call(new SubscribeNewsletter { Email = "mia43@example.org", FirstName = "Mia", LastName = "Klein" });

            // The applied unsubscriber has turned Tom's consent to 'N'.
            using (var db = _host.Open())
                Assert.Equal("N", db.Scalar<string>("select Newsl_Erlaubt from TEILNEHM where NR = 4302"));
            // The diff export carries only the newly subscribed contact, whose external id ends in
            // ".A".
            Assert.EndsWith(".A:mia43@example.org", Assert.Single(Export(new DiffContactExport { ToMqServer = true })));
        }

        /// <summary>Job 44: the lecturer posts in the channel of the course; its participant sees the post unread, views it and has read it.</summary>
        [Fact]
        public void ChatsInTheChannelOfACourse()
        {
            var course = Courses(44)[0];
            using (var db = _host.Open())
            {
                // Lecturer 4401 is assigned to the course, and participant 4401 is booked on it,
                // which makes both of them channel members.
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (4401, 'Lehrer', 'Lena')");
                db.ExecuteSql("insert into DOZ_KURS (ID, KURS, DOZENT, TYP, LFDNR) values (4401, @course, 4401, 'K', 1)", new { course });
                db.ExecuteSql("insert into BELEGUNG (ID, KNR, TNR, STATUS_1) values (4401, @course, 4401, 'A')", new { course });
            }
            var lecturer = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "4401");
            var participant = BookingJobHost.Person(4401);
            var attendee = BookingJobHost.Session(participant);

            // The channel is opened for the course topic and is named after the title of the first
            // course.
            var channel = _host.Call(new JoinChannel { Session = Lecturer(4401), UserId = lecturer, Topic = "Course", TopicId = BookingJobHost.Course(course) }).Channel;
            _host.Call(new CreatePost { Session = Lecturer(4401), UserId = lecturer, ChannelId = channel.Id, Message = "Bitte Schürzen mitbringen." });

            Assert.Equal("Töpfern", channel.Name);
            // The lecturer's post is unread for the participant before the view, and read after
            // it.
            Assert.Equal(1, _host.Call(new GetChannels { Session = attendee, UserId = participant }).TotalUnreadPosts);
            var view = _host.Call(new ViewChannel { Session = attendee, UserId = participant, ChannelId = channel.Id });
            Assert.Equal("Bitte Schürzen mitbringen.", Assert.Single(view.Content).Message);
            Assert.Equal("Lena Lehrer", Assert.Single(view.ChannelMembers).Alias);
            Assert.Equal(0, _host.Call(new GetChannels { Session = attendee, UserId = participant }).TotalUnreadPosts);
        }

        /// <summary>
        /// Job 41: a report over the course's key column and its bookings prints every booking, not one row per course (the
        /// report layout beside its template in the program folder; printed through the private CUPS server, CUPS_SERVER).
        /// </summary>
        [Fact]
        public void PrintsEveryRowOfAReportOverAKeyColumn()
        {
            // The second course, P412.
            var course = Courses(41)[1];
            using (var db = _host.Open())
                db.ExecuteSql("insert into BELEGUNG (ID, KNR, TNR) values (4101, @course, 4101), (4102, @course, 4102), (4103, @course, 4103)", new { course });
            // Template and layout are written relative to the working directory, into the folder
            // the service watches; the finally block removes them again.
            var template = Path.Combine("ReportTemplates", "de-DE", "Belegung.rtmpl");
            var layout = Path.Combine("ReportTemplates", "de-DE", "Templates", "Belegung.lst");
            var filter = new InternalReportFilter { Id = "nr", Name = "Kurs-Nr.", FieldName = "KURSE.NR", DataType = ReportFilterDataType.varchar };
            var report = new InternalReport
            {
                Name = "Belegung", Path = "ReportTemplates/de-DE/Templates/Belegung.lst", Roles = new List<UserAccountRole> { UserAccountRole.All },
                SqlMain = "select KURSE.NR, BELEGUNG.TNR from KURSE inner join BELEGUNG on BELEGUNG.KNR = KURSE.NR @WHERE", Filters = new List<InternalReportFilter> { filter },
            };
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(layout));
                File.WriteAllText(layout, "Belegung");
                File.WriteAllText(template, report.SerializeToCdataXml());
                // Asks for the report by culture and template name, with the filter "nr" set to
                // the course.
                var print = new PrintReport { Session = Staff(UserAccountRole.Admin), Report = new Report { Id = "de-DE--Belegung", Filters = new List<ReportFilter> { new ReportFilter { Id = "nr", Value = course } } } };
                // The service's folder watcher sees the new template within 10 s.
                var printed = _host.Send(print);
                // Retries up to 100 times, 100 ms apart (about 10 s), until the watcher has loaded
                // the template and the print answers with status 200.
                for (var i = 0; i < 100 && printed.Status != 200; i++, Thread.Sleep(100))
                    printed = _host.Send(print);

                // All three bookings of the course appear in the PDF text, not just one row per
                // course.
                var text = CoursesTests.PdfText(printed.Response.Data);
                Assert.All(new[] { "4101", "4102", "4103" }, tnr => Assert.Contains(tnr, text));
            }
            finally
            {
                File.Delete(template);
                File.Delete(layout);
            }
        }
    }
}
