/*
 * Two tests, each starting its own host on a fresh CreateLissy database. The waiting-list test
 * puts two users on the waiting list of a full one-place course with one-way orders, frees the
 * place, and calls WaitingListNotificationsDiff twice: the first call must mail both candidates
 * and the second none. The scan test writes three PDFs with WriteScan into a scanner folder before
 * the host starts, configures that folder as a QR-code watch directory and maps OLE folder id 2 to
 * a contracts folder. It then waits for the ProcessQrCode rows and checks where each file went and
 * which OLELOG entries were written. Its temporary folders are removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Backend.Tests.Service;
using cyvivan.Connect.LISSY;
using cyvivan.Connect.ServiceModel;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ServiceStack.OrmLite;
using Xunit;
using ZXing;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// Job 53, waiting-list notifications, and job 57, scanned documents with QR codes, on a running LISSY service.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class WaitingListQrCodeTests
    {
        /// <summary>
        /// Replaces the account options with PromotionalUseStrategy None; both tests start their
        /// hosts with it.
        /// </summary>
        private static void Lissy(Settings settings) => settings.UserAccountOptions = new UserAccountOptions { PromotionalUseStrategy = PromotionalUseStrategy.None };

        [Fact]
        public void Job53_WaitingListCandidatesOfACourseWithAFreePlaceGetOneMail()
        {
            // Turns off the confirmation mail and sets the waiting-list link, which the test then
            // expects in the mail body.
            void Configure(Settings settings)
            {
                Lissy(settings);
                settings.NotificationOptions.ShouldSendConfirmationMail = false;
                settings.NotificationOptions.WaitingListNotificationUrl = "https://web.example/warteliste";
            }
            using (var host = new BookingJobHost(TestDatabases.CreateLissy(), configure: Configure))
            {
                using (var db = host.Open())
                {
                    // Address ids equal the ids passed to BookingJobHost.Person, so each order
                    // below books for a seeded address with a mail.
                    db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, VORNAME, NAME, EMAIL) values (5301, 'Anna', 'Muster', 'anna@example.org'), (5302, 'Ben', 'Beispiel', 'ben@example.org')");
                    // TN_MAX 1 with TN_IST 1 makes the course full, so both orders land on its
                    // waiting list.
                    db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (5301, '531-1', 'Aquarellmalen', 'geplant', 1, 1, 0, @start)", new { start = DateTime.Today.AddMonths(2) });
                    db.ExecuteSql("insert into WEB (web_id, sid, freigabe, anmeldung, titel) values (5301, 5301, 'J', 'J', 'Aquarellmalen')");
                }
                foreach (var user in new[] { BookingJobHost.Person(5301), BookingJobHost.Person(5302) })
                {
                    // As the web platform sends them: one-way, so the full course takes them on its waiting list.
                    var order = new Order
                    {
                        UserAccountId = user,
                        BillToAddressId = user,
                        OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = BookingJobHost.Course(5301), Attendants = new List<Attendant> { new Attendant(user, RegistrationLevel.WaitingList) } } },
                    };
                    Assert.Null(host.Call(new PlaceOrder { OneWay = true, Session = BookingJobHost.Session(user), Order = order }).ResponseStatus);
                }
                // A place of the full course is free again.
                using (var db = host.Open())
                    db.ExecuteSql("update KURS set TN_IST = 0 where KURS_ID = 5301");

                // The first call finds a free place and mails both candidates; the second must
                // send nothing, so each candidate is notified once.
                var first = host.Call(new WaitingListNotificationsDiff());
                var second = host.Call(new WaitingListNotificationsDiff());

                Assert.Equal(2, first.MailCount);
                Assert.Equal(0, second.MailCount);
                Assert.Contains("https://web.example/warteliste", host.Smtp.Mail("anna@example.org", "Freier Platz im Kurs Aquarellmalen").TextBody);
                host.Smtp.Mail("ben@example.org", "Freier Platz im Kurs Aquarellmalen");
            }
        }

        /// <summary>A one-page PDF showing the QR code of the content (none when null).</summary>
        private static void WriteScan(string path, string content)
        {
            // Builds a one-page A4 PDF; when content is null the page stays blank, which the scan
            // test expects to be processed as a failure.
            using (var pdf = new PdfDocument())
            {
                var page = pdf.AddPage();
                page.Size = PdfSharp.PageSize.A4;
                if (content != null)
                {
                    using (var gfx = XGraphics.FromPdfPage(page))
                    using (var bitmap = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = { Width = 300, Height = 300 } }.Write(content))
                    using (var png = new MemoryStream())
                    {
                        bitmap.Save(png, ImageFormat.Png);
                        // The stream is rewound after saving, because XImage.FromStream reads from
                        // the current position.
                        png.Position = 0;
                        // Drawn 150 × 150 points at x 400, y 40, so it ends at x 550 and stays
                        // inside the A4 width of about 595 points.
                        gfx.DrawImage(XImage.FromStream(png), 400, 40, 150, 150);
                    }
                }
                pdf.Save(path);
            }
        }

        [Fact]
        public void Job57_ScannedDocumentsWithQrCodesGoToTheOleFolder()
        {
            // A unique root holds the scanner folder and the OLE folder, with the contracts folder
            // inside the OLE folder.
            var root = Path.Combine(Path.GetTempPath(), "cyvivan-scans-" + Guid.NewGuid().ToString("N"));
            var scans = Directory.CreateDirectory(Path.Combine(root, "Scanner")).FullName;
            var ole = Directory.CreateDirectory(Path.Combine(root, "OLE")).FullName;
            var contracts = Directory.CreateDirectory(Path.Combine(ole, "Vertraege")).FullName;
            var database = TestDatabases.CreateLissy();
            // Scanned before the start: the watcher queues the files it finds at its start, as it does those it sees come in.
            WriteScan(Path.Combine(scans, "vertrag.pdf"), "5701-2-Vertrag");
            // Content that is only a number; the test expects this file in the OLE folder's
            // Scans/OK and an OLELOG entry under 5702.
            WriteScan(Path.Combine(scans, "brief.pdf"), "5702");
            // A scan without a code; the test expects it in Scans/ERROR and a row with Success
            // false.
            WriteScan(Path.Combine(scans, "leer.pdf"), null);
            try
            {
                // LissyOleDirUnc is the OLE folder and the mapping with Id "2" is the contracts
                // folder, where the test expects the scan whose content has 2 as its middle part.
                using (var host = new BookingJobHost(database, configure: settings =>
                {
                    Lissy(settings);
                    settings.NotificationOptions.LissyOleDirUnc = ole;
                    settings.QrCodeOptions = new QrCodeOptions
                    {
                        Enabled = true,
                        WatchDirs = new List<Folder> { new Folder { Name = "Scanner", Path = scans } },
                        OleMappings = new List<Folder> { new Folder { Id = "2", Name = "Verträge", Path = contracts } },
                    };
                }))
                using (var db = host.Open())
                {
                    // The watcher queues each file; the queue worker polls every 30 s.
                    for (var i = 0; i < 600 && db.Count<ProcessQrCode>(x => x.ProcessedAt != null) < 3; i++)
                        Thread.Sleep(100);

                    // Rows are keyed by file name; ToDictionary would throw if a file had been
                    // recorded twice.
                    var rows = db.Select<ProcessQrCode>().ToDictionary(x => x.FileName);
                    Assert.Equal(3, rows.Count);
                    Assert.True(rows["vertrag.pdf"].Success);
                    Assert.Equal("5701-2-Vertrag", rows["vertrag.pdf"].Content);
                    Assert.True(rows["brief.pdf"].Success);
                    Assert.False(rows["leer.pdf"].Success);
                    Assert.True(File.Exists(Path.Combine(contracts, "vertrag.pdf")));
                    Assert.True(File.Exists(Path.Combine(ole, "Scans", "OK", "brief.pdf")));
                    Assert.True(File.Exists(Path.Combine(ole, "Scans", "ERROR", "leer.pdf")));
                    // Every scan must have left the watched folder, whether it succeeded or not.
                    Assert.Empty(Directory.GetFiles(scans));
                    var entries = db.Select<OLELOG>().OrderBy(x => x.SID).ToList();
                    // Only the two successful scans get OLELOG entries, under the leading numbers
                    // of their contents.
                    Assert.Equal(new[] { 5701, 5702 }, entries.Select(x => x.SID));
                    // The contract scan's note is the last part of its content.
                    Assert.Equal("Vertrag", entries[0].NOTIZ);
                }
            }
            finally
            {
                // Deletes the whole root, including moved scans, even when an assertion fails.
                Directory.Delete(root, true);
            }
        }
    }
}
