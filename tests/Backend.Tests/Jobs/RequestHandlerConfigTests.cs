/*
 * Sends the mail preview and report-file requests to the admin host that the admin tests also use,
 * and checks the rendered text or file list that comes back. The report-file test writes into the
 * host's report template folder and polls the listing, because the service sees file changes only
 * through a folder watcher. Its finally block removes whatever it left on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>The configuration requests that no service answered (GetMailPreview, AllReportFiles) on the admin jobs' Privoria service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class RequestHandlerConfigTests : IClassFixture<AdminTests.AdminHost>
    {
        private readonly AdminTests.AdminHost _host;

        public RequestHandlerConfigTests(AdminTests.AdminHost host)
        {
            _host = host;
        }

        [Fact]
        public void GetMailPreview_RendersTheTemplateWithSampleDataOrTheDataOfAQueuedMail()
        {
            // The queued mail's body differs from the template's sample text, so the previews
            // below can be told apart by their opening words.
            var mail = new SendEmail
            {
                TemplateName = "general.tmpl", Culture = "de-DE", DataContextType = typeof(GeneralMailContext),
                DataContext = new GeneralMailContext { MailTo = "anna@example.org", Subject = "Kursbeginn", Body = "Ihr Kurs beginnt morgen." },
            };
            // Saving gives mail its Id, which the queued preview and the not-found case then use.
            using (var db = _host.Db())
                db.Save(mail);

            var sample = _host.Send(new GetMailPreview { Name = "general.tmpl", Culture = "de-DE" });
            var queued = _host.Send(new GetMailPreview { Name = "general.tmpl", Culture = "de-DE", MailId = mail.Id });

            Assert.StartsWith("Dies ist eine Testnachricht.", sample.Body);
            Assert.StartsWith("Ihr Kurs beginnt morgen.", queued.Body);
            // UseLastMailId picks the most recently queued mail, which here is the one just saved.
            Assert.StartsWith("Ihr Kurs beginnt morgen.", _host.Send(new GetMailPreview { Name = "general.tmpl", Culture = "de-DE", UseLastMailId = true }).Body);
            // An id 1000 past the saved mail names no mail and fails with NotFoundException.
            Assert.Equal("NotFoundException", _host.Fail(new GetMailPreview { Name = "general.tmpl", Culture = "de-DE", MailId = mail.Id + 1000 }).Error.ErrorCode);
        }

        /// <summary>The layout files of the culture's report templates, under the names DeleteReportFile takes.</summary>
        [Fact]
        public void AllReportFiles_ListsTheLayoutFilesOfTheReportTemplates()
        {
            // The paths the two uploads land at, kept so the finally block can delete them.
            var layout = Path.Combine("ReportTemplates", "de-DE", "Templates", "Aushang.lst");
            var template = Path.Combine("ReportTemplates", "de-DE", "Aushang.rtmpl");
            try
            {
                var report = new InternalReport { Name = "Aushang", Path = "ReportTemplates/de-DE/Templates/Aushang.lst", SqlMain = "select NR from KURSE", Roles = new List<UserAccountRole> { UserAccountRole.All } };
                // The layout holds two arbitrary bytes, because only its name matters to the
                // listing.
                _host.Call<PostReportFileResponse>(new PostReportFile { FileName = "Templates/Aushang.lst", Content64 = Convert.ToBase64String(new byte[] { 1, 2 }) });
                // The template file holds the report serialized as XML, and its Path points at the
                // layout uploaded just before.
                _host.Call<PostReportFileResponse>(new PostReportFile { FileName = "Aushang.rtmpl", Content64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(report.SerializeToCdataXml())) });

                // Waits until the watcher lists a file, then deletes that file by the name the
                // listing gave.
                var files = Files(x => x.Any());
                _host.Call<DeleteReportFileResponse>(new DeleteReportFile { Name = files.Single() });

                // Only the layout appears in the listing, not the .rtmpl template.
                Assert.Equal(new[] { "Aushang.lst" }, files);
                // After the delete, the listing must become empty within the polling window.
                Assert.Empty(Files(x => !x.Any()));
            }
            finally
            {
                // Removes both files if they still exist, so later runs start from an empty
                // folder.
                foreach (var file in new[] { layout, template }.Where(File.Exists))
                    File.Delete(file);
            }
        }

        /// <summary>The listed files once the service's folder watcher has seen the change (up to 10 s).</summary>
        private List<string> Files(Func<List<string>, bool> done)
        {
            // Polls at most 100 more times, 100 ms apart; if done never holds, the last list is
            // returned and the caller's assertion fails.
            var files = _host.Call<AllReportFilesResponse>(new AllReportFiles { Culture = "de-DE" }).Files;
            for (var i = 0; i < 100 && !done(files); i++, Thread.Sleep(100))
                files = _host.Call<AllReportFilesResponse>(new AllReportFiles { Culture = "de-DE" }).Files;
            return files;
        }
    }
}
