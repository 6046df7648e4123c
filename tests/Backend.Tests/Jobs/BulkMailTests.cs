/*
 * Checks two bulk-mail jobs end to end, each on its own host and database: a chat post sent with
 * notify-by-mail, and the default Reminder job. Both tests seed rows with raw SQL, start the job
 * through the host and then check the mails its SMTP captured. The chat test also reads the queued
 * mails to check that only the intended recipients were chosen.
 */
using System;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// Job 44 with notify-by-mail on a running Privoria service: the post goes to the other members of the channel as a
    /// bulk mail (SQL template BulkNotifications/ChatNotificationEmail, mail bulk_chat_notification.tmpl).
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class BulkChatMailTests : IClassFixture<BulkChatMailTests.Host>
    {
        public sealed class Host : BookingJobHost
        {
            /// <summary>
            /// A database of its own, so the queued mails below stem from this test alone.
            /// </summary>
            public Host() : base(TestDatabases.CreatePrivoria("jobs_bulk")) { }
        }

        private readonly Host _host;

        public BulkChatMailTests(Host host)
        {
            _host = host;
        }

        [Fact]
        public void MailsAPostToTheOtherMembersOfTheChannel()
        {
            using (var db = _host.Open())
            {
                // A visible course, its lecturer through DOZ_KURS, one booked participant and a
                // mail row for each of the two people.
                db.ExecuteSql("insert into KURSE (NR, TITEL, InternetAktiv) values ('P4421', 'Töpfern', 'J')");
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (4421, 'Lehrer', 'Lena')");
                db.ExecuteSql("insert into DOZ_KURS (ID, KURS, DOZENT, TYP, LFDNR) values (4421, 'P4421', 4421, 'K', 1)");
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME) values (4422, 'Muster', 'Tom')");
                db.ExecuteSql("insert into BELEGUNG (ID, KNR, TNR, STATUS_1) values (4422, 'P4421', 4422, 'A')");
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (4421, '4421', 'D', 'E', 'lena@example.org')");
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (4422, '4422', 'T', 'E', 'tom@example.org')");
            }
            var lecturerId = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "4421");
            // The lecturer's session is a JWT built directly for lecturer 4421, valid for one
            // hour.
            var lecturer = new SessionData { SessionId = JwtHelper.CreateLecturerSession(lecturerId, BookingJobHost.Vendor, DateTime.Now.AddHours(1), "lena", "web") };
            var participantId = BookingJobHost.Person(4422);
            var participant = BookingJobHost.Session(participantId);
            var course = BookingJobHost.Course("P4421");

            // Both join the channel of the course topic; the participant's join for the same
            // course puts him in the channel the lecturer's post goes to.
            var channel = _host.Call(new JoinChannel { Session = lecturer, UserId = lecturerId, Topic = "Course", TopicId = course }).Channel;
            _host.Call(new JoinChannel { Session = participant, UserId = participantId, Topic = "Course", TopicId = course });
            _host.Call(new CreatePost { Session = lecturer, UserId = lecturerId, ChannelId = channel.Id, Message = "Der Kurs beginnt eine Stunde später.", NotifyByMail = true });

            // The subject names the course title, the text carries the post. The queued mails of
            // the template are then deserialized with TypeSerializer, and their recipients must be
            // the participant alone.
            _host.Smtp.Mail("tom@example.org", "Neue Nachricht im Kanal Töpfern", "Der Kurs beginnt eine Stunde später.");
            // The author is not notified.
            using (var db = _host.Open())
                Assert.Equal(new[] { "tom@example.org" }, db.Select<SendEmail>(x => x.TemplateName == "bulk_chat_notification.tmpl")
                    .Select(x => TypeSerializer.DeserializeFromString<DynamicMailContext>((string)x.DataContext).MailTo));
        }
    }

    /// <summary>
    /// Job 52 on a running LISSY service: the default bulk job Reminder (AddDefaultBulkMailJobs, SQL template
    /// BulkNotifications/Reminder, mail bulk_reminder_zurp.tmpl) mails the participants of the courses that begin the next day.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class BulkReminderTests : IClassFixture<LissyJobHost>
    {
        private readonly LissyJobHost _host;

        public BulkReminderTests(LissyJobHost host)
        {
            _host = host;
        }

        [Fact]
        public void RemindsTheParticipantsOfTheCoursesBeginningTomorrow()
        {
            // Courses starting tomorrow are reminded; the second course, three days out, must not
            // be.
            var tomorrow = DateTime.Today.AddDays(1);
            // Course, web entry, address and registration share the id; the participant id is the
            // id times ten, for example 52010 for 5201.
            using (var db = _host.Open())
                foreach (var (id, start, mail) in new[] { (5201, tomorrow, "anna@example.org"), (5202, tomorrow.AddDays(2), "ben@example.org") })
                {
                    var args = new { id, start, mail, teiln = id * 10 };
                    // The course number is the id prefixed by '241-'; start and end fall on the
                    // same day.
                    db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, BEGINN_D, ENDE_D) values (@id, concat('241-', @id), 'Spanisch A1', @start, @start)", args);
                    // The released web entry gives the title that the reminder subject uses
                    // instead of TITEL1.
                    db.ExecuteSql("insert into WEB (web_id, sid, freigabe, titel) values (@id, @id, 'J', 'Spanisch für Anfänger')", args);
                    db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, VORNAME, NAME, EMAIL) values (@id, @teiln, 'Anna', 'Muster', @mail)", args);
                    db.ExecuteSql("insert into ANMELDUNG (ANMELD_ID, KURS_ID, TEILN_ID, STATUS) values (@id, @id, @teiln, 'Angemeldet')", args);
                }
            // Takes the Reminder job from the default jobs and sends it to the host as a request.
            var options = new NotificationOptions();
            options.AddDefaultBulkMailJobs();
            var reminder = options.BulkNotifications.Single(x => x.SqlTemplate == "Reminder");

            var response = _host.Call(reminder);
            // One mail for the course beginning tomorrow and no errors.
            Assert.Equal((1, 0), (response.Count, response.Errors));

            // The date in the subject is day, month and year without zero padding.
            _host.Smtp.Mail("anna@example.org", $"Erinnerung: Ihr Kurs Spanisch für Anfänger beginnt am {tomorrow.Day}.{tomorrow.Month}.{tomorrow.Year}", "Guten Tag Anna Muster");
        }
    }
}
