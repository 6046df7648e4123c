/*
 * Checks that templates resolve through a layered path provider, with the embedded templates first
 * and then a per-test program folder whose files override them. The SQL test writes override files
 * into that folder and calls Reset before each lookup so that the new files are seen. The mail
 * test renders the embedded general template from a context. Dispose deletes the folder
 * afterwards.
 */
using System;
using System.IO;
using cyvivan.Connect;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.IO;
using ServiceStack.VirtualPath;
using Xunit;

namespace Backend.Tests.Templates
{
    public class TemplateTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test-class instance means each xUnit test gets its own folder.
        /// </summary>
        private readonly string _programDir = Path.Combine(Path.GetTempPath(), "cyvivan-templates-" + Guid.NewGuid().ToString("N"));

        /// <summary>The embedded templates of 006, then the "program folder" of the test.</summary>
        private cyvivanVirtualPathProvider CreatePathProvider()
        {
            Directory.CreateDirectory(_programDir);
            return new cyvivanVirtualPathProvider(null,
                new ResourceVirtualPathProvider(null, typeof(cyvivanConnectAppHostExtensions)),
                new FileSystemVirtualPathProvider(null, _programDir));
        }

        [Fact]
        public void CustomSqlTemplateInProgramFolderOverridesEmbeddedOne()
        {
            // LISSY on MSSQL selects the SqlTemplates/<group>/LISSY/MSSQL subfolder that the test
            // writes into below.
            var repository = new FileSystemSqlTemplateRepository(new TargetSystemConfig { TargetType = TargetSystemEnum.LISSY, DbType = DbTypeEnum.MSSQL }, CreatePathProvider());

            var embedded = repository.GetQuery("Config", "ComboboxItems");
            // The count is taken before the override so the later count check shows that the
            // custom file replaces the embedded query rather than adding one.
            var count = repository.GetAllQueries("Config").Count;
            Assert.False(embedded.IsCustom);
            Assert.Equal("", embedded.Statement);
            // The same name with SqlCommandType.Variable is a different key, so the lookup fails
            // even though a query with that name exists.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => repository.GetQuery("Config", "ComboboxItems", SqlCommandType.Variable));

            var dir = Directory.CreateDirectory(Path.Combine(_programDir, "SqlTemplates", "Config", "LISSY", "MSSQL"));
            // The type-index-name form QUERY_01_ComboboxItems maps to the same key as the embedded
            // query.
            File.WriteAllText(Path.Combine(dir.FullName, "QUERY_01_ComboboxItems.sql"), "select 'Anrede' as Type, 'Frau' as Value");
            // The file was written after the first lookup, so it only shows up once Reset has run.
            repository.Reset();

            var custom = repository.GetQuery("Config", "ComboboxItems");
            Assert.True(custom.IsCustom);
            Assert.Equal("select 'Anrede' as Type, 'Frau' as Value", custom.Statement);
            Assert.Equal(count, repository.GetAllQueries("Config").Count);

            // an index-first name keeps its underscores after the type
            File.WriteAllText(Path.Combine(dir.FullName, "01_QUERY_Course_Extra.sql"), "select 1 as Extra");
            repository.Reset();
            Assert.Equal("select 1 as Extra", repository.GetQuery("Config", "Course_Extra").Statement);

            // the old alias Vat of a custom fee template is renamed to TaxRateId, in the file too
            var courseDetails = Directory.CreateDirectory(Path.Combine(_programDir, "SqlTemplates", "CourseDetails", "LISSY", "MSSQL"));
            var fees = Path.Combine(courseDetails.FullName, "QUERY_02_CourseFees.sql");
            File.WriteAllText(fees, "select ERTRAG2KURS.ERTRAG2KURS_ID as Id, ERTRAG2KURS.MWST_SATZ as Vat from ERTRAG2KURS");
            repository.Reset();
            Assert.Equal("select ERTRAG2KURS.ERTRAG2KURS_ID as Id, ERTRAG2KURS.MWST_SATZ as TaxRateId from ERTRAG2KURS", repository.GetQuery("CourseDetails", "CourseFees").Statement);
            Assert.Equal("select ERTRAG2KURS.ERTRAG2KURS_ID as Id, ERTRAG2KURS.MWST_SATZ as TaxRateId from ERTRAG2KURS", File.ReadAllText(fees));
        }

        [Fact]
        public void MailMergeFillsGeneralTemplateFromDataContextAndVariables()
        {
            // Only the mail template repository is supplied. Institution is set because the
            // template reads its name and mail address.
            var configManager = new ConfigurationManager(null, new FileSystemMailTemplateRepository(CreatePathProvider()), null, null, null)
            {
                Settings = new Settings(),
                Institution = new Institution { Name = "Musterfirma GmbH", Mail = "info@musterfirma.example" }
            };
            // The subject contains CRLF, and the expected subject "Neue Nachricht" shows that the
            // line break becomes a single space.
            var context = new GeneralMailContext { MailTo = "anna@example.org", Subject = "Neue\r\nNachricht", Body = "Hallo Anna", Institution = configManager.Institution };

            var message = new VelocityMailCreator(configManager, new cyvivanConnectState()).CreateEmailMessages(null, "de-DE", "general.tmpl", context);

            Assert.Equal("anna@example.org", message.To);
            Assert.Equal("info@musterfirma.example", message.From);
            Assert.Equal("Neue Nachricht", message.Subject);
            // CRLF is turned into LF so the comparison does not depend on the template's line
            // endings.
            Assert.Equal("Hallo Anna\n\nMit freundlichen Grüßen\nMusterfirma GmbH", message.Body.Replace("\r\n", "\n"));
            Assert.Empty(message.Attachments);
        }

        public void Dispose()
        {
            if (Directory.Exists(_programDir))
                Directory.Delete(_programDir, true);
        }
    }
}
