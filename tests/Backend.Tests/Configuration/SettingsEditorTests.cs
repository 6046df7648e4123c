/*
 * Each test gets its own directory and config file from the constructor, with the working
 * directory switched to it; Dispose switches back and deletes the directory. A test opens Main,
 * finds grid entries by label through Items and Item, and reads or types values through Shown and
 * Type. It then clicks save and checks the result by loading the file again, both through
 * AppConfigSettingsRepository and as raw XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.Configuration;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.Configuration
{
    /// <summary>
    /// The settings editor behind its licence check: its Main form over a cyvivan.Connect.exe.config
    /// in the working directory (as ConfigAppHost finds it), on the X display of scripts/test.sh.
    /// The grid is read and edited through Mono's grid entries (ValueText is the text the grid shows,
    /// SetValue what a typed value goes through).
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class SettingsEditorTests : IDisposable
    {
        /// <summary>
        /// The password test expects "geheim" shown as "[hidden]", never written out in clear, and
        /// port 3306 changed to 3307 in the saved value.
        /// </summary>
        private const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=dbo;User ID=root;Password=geheim;";
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh directory with a
        /// new GUID.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "cyvivan.Configuration-" + Guid.NewGuid().ToString("N"));
        private string ConfigPath => Path.Combine(_directory, "cyvivan.Connect.exe.config");

        public SettingsEditorTests()
        {
            Directory.CreateDirectory(_directory);
            // JwtSecret and the startup element are not shown by the editor, and the first test
            // checks that they survive a save. GlobalOptions is absent, so the grid shows its
            // default.
            new XDocument(new XElement("configuration",
                new XElement("appSettings",
                    Setting("HttpListenTo", "http://127.0.0.1:1337/"),
                    Setting("MqEnabled", "true"),
                    Setting("JwtSecret", "s3cret"),
                    Setting("TargetSystemConfig", "{ConnectionString:\"" + ConnectionString + "\",DbType:MSSQL,TargetType:LISSY,UserId:WS,IsEncrypted:False}"),
                    Setting("RabbitMqConfig", "{Host:127.0.0.1,VirtualHost:/,Username:guest,Password:guest,Port:5672,IsEncrypted:False}"),
                    Setting("SmtpConfig", "{Server:127.0.0.1,Port:25,IsEncrypted:False}")),
                new XElement("startup"))).Save(ConfigPath);
            // ConfigAppHost reads and writes the file relative to the working directory; the collection
            // runs alone, so nothing else sees the change.
            Environment.CurrentDirectory = _directory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            Directory.Delete(_directory, true);
        }

        private static XElement Setting(string key, string value)
            => new XElement("add", new XAttribute("key", key), new XAttribute("value", value));

        private static PropertyGrid Grid(Form form) => (PropertyGrid)form.Controls.Find("propertyGrid", true).Single();

        /// <summary>
        /// Depth-first flattening that descends only into categories. Sub-properties of a section,
        /// such as Host under RabbitMqConfig, are left out; Item reaches them by expanding the
        /// section.
        /// </summary>
        private static IEnumerable<GridItem> Items(GridItem item)
            => item.GridItems.Cast<GridItem>().SelectMany(x => new[] { x }.Concat(x.GridItemType == GridItemType.Category ? Items(x) : new GridItem[0]));

        private static GridItem Item(PropertyGrid grid, string section, string property = null)
        {
            // Climbs from the selected item up to the root, so a grid without a selected item
            // would throw here.
            var root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            // Single fails when no property, or more than one, carries the label across all
            // categories.
            var item = Items(root).Single(x => x.GridItemType == GridItemType.Property && x.Label == section);
            if (property == null)
                return item;
            // The section is expanded before its children are read, and the child is then matched
            // by label.
            item.Expanded = true;
            return item.GridItems.Cast<GridItem>().Single(x => x.Label == property);
        }

        /// <summary>
        /// Reflection fails with a null property on a grid item that has no ValueText.
        /// </summary>
        private static string Shown(GridItem item) => (string)item.GetType().GetProperty("ValueText").GetValue(item);

        private static void Type(GridItem item, string text)
        {
            // SetValue fills its second argument, an out parameter, and Invoke writes that value
            // back into arguments[1]. It becomes the assertion message when SetValue returns
            // false.
            var arguments = new object[] { text, null };
            Assert.True((bool)item.GetType().GetMethod("SetValue").Invoke(item, arguments), (string)arguments[1]);
        }

        private static void Save(Form form) => ((Button)form.Controls.Find("btnSave", true).Single()).PerformClick();

        [Fact]
        public void ShowsTheSectionsOfTheConfigFileAndSavesAnEditedValue()
        {
            using (var form = new Main())
            {
                form.Show();
                Application.DoEvents();
                var grid = Grid(form);

                Assert.Equal(Localization_Settings.RabbitMqConfigLabel, Shown(Item(grid, "RabbitMqConfig")));
                Assert.Equal("127.0.0.1", Shown(Item(grid, "RabbitMqConfig", "Host")));
                Assert.Equal("http://127.0.0.1:1337/", Shown(Item(grid, "ListenToPort")));
                Assert.Equal("LISSY", Shown(Item(grid, "TargetSystemOptions", "TargetType")));
                // A section missing from the file shows its default.
                Assert.Equal("de-DE", Shown(Item(grid, "GlobalOptions", "DefaultCulture")));

                Type(Item(grid, "RabbitMqConfig", "Host"), "mq.example.org");
                // The text has spaces around it, yet 2525 is expected as the saved number.
                Type(Item(grid, "SmtpConfig", "Port"), " 2525 ");
                Save(form);
            }

            var saved = new AppConfigSettingsRepository(ConfigPath).Load();
            Assert.Equal("mq.example.org", saved.RabbitMqConfig.Host);
            Assert.Equal(2525, saved.SmtpConfig.Port);
            Assert.Equal(TargetSystemEnum.LISSY, saved.TargetSystemOptions.TargetType);
            // What the editor does not show stays.
            var file = XDocument.Load(ConfigPath).Root;
            Assert.Equal("s3cret", file.Element("appSettings").Elements("add").Single(x => (string)x.Attribute("key") == "JwtSecret").Attribute("value").Value);
            Assert.NotNull(file.Element("startup"));
        }

        [Fact]
        public void OffersTheDefaultBulkMailJobsDisabledAndSavesThem()
        {
            using (var form = new Main())
            {
                form.Show();
                Application.DoEvents();
                var shown = (List<SendBulkMails>)Item(Grid(form), "NotificationOptions", "BulkNotifications").Value;
                // Eight default jobs, all disabled. Saving without edits must write them in the
                // order checked below.
                Assert.Equal(8, shown.Count);
                Assert.All(shown, x => Assert.Equal(false, x.Enabled));
                Save(form);
            }

            var saved = new AppConfigSettingsRepository(ConfigPath).Load().NotificationOptions.BulkNotifications;
            Assert.Equal(new[] { "Feedback", "FeedbackAnalysis001", "Reminder", "RegisterToSubsequentCourseV2", "ReminderOnline", "LecturerContractReleased", "PushByCourseLecturer", "PushByCourseDate" },
                saved.Select(x => x.SqlTemplate));
            Assert.All(saved, x => Assert.Equal(false, x.Enabled));
        }

        [Fact]
        public void ShowsPasswordsHiddenAndSavesTheirRealValuesEncrypted()
        {
            using (var form = new Main())
            {
                form.Show();
                Application.DoEvents();
                var grid = Grid(form);

                var smtpPassword = Item(grid, "SmtpConfig", "Password");
                Assert.True((bool)smtpPassword.GetType().GetProperty("IsPassword").GetValue(smtpPassword));
                Type(smtpPassword, "neu-geheim");

                // The connection string as PasswordConverter shows it and takes it back (Mono's grid
                // shows and takes string values without their converter): the port is changed, the
                // password left hidden.
                var connectionString = Item(grid, "TargetSystemOptions", "ConnectionString");
                // The converter's round trip: ConvertToString replaces the password with
                // "[hidden]", and ConvertFromString of the edited text must bring back the real
                // password. The saved connection string is expected with the original password and
                // port 3307.
                var converter = connectionString.PropertyDescriptor.Converter;
                var shown = converter.ConvertToString(connectionString.Value);
                Assert.Equal(ConnectionString.Replace("geheim", "[hidden]"), shown);
                Type(connectionString, (string)converter.ConvertFromString(shown.Replace("3306", "3307")));
                Save(form);
            }

            // All values are joined, so neither the clear SMTP password, the connection string's
            // password nor the placeholder may appear anywhere. Loading through the repository
            // must still give the real values.
            var raw = string.Join("\n", XDocument.Load(ConfigPath).Root.Element("appSettings").Elements("add").Select(x => x.Attribute("value").Value));
            Assert.DoesNotContain("geheim", raw);
            Assert.DoesNotContain("hidden", raw);
            var saved = new AppConfigSettingsRepository(ConfigPath).Load();
            Assert.Equal(ConnectionString.Replace("3306", "3307"), saved.TargetSystemOptions.ConnectionString);
            Assert.Equal("neu-geheim", saved.SmtpConfig.Password);
        }
    }
}
