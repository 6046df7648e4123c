/*
 * Loads the application's settings from the appSettings element of the XML config file at the
 * given path, and saves them back there, one entry per options section. Every Load reads the file
 * again from disk. Save also reloads the file and rewrites only the listed sections, so the rest
 * of the file is kept. Save encrypts the object before writing and always decrypts it afterwards,
 * so the caller's object ends up in its decrypted form.
 */
using System.Xml.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// The settings as the settings editor keeps them: one JSV value per section in the
    /// &lt;appSettings&gt; of cyvivan.Connect.exe.config, secrets encrypted. A missing section is
    /// read as an empty one.
    /// </summary>
    public class AppConfigSettingsRepository : ISettingsRepository
    {
        /// <summary>
        /// The path is kept as given and is used for every Load and Save.
        /// </summary>
        private readonly string _configPath;

        public AppConfigSettingsRepository(string configPath)
        {
            _configPath = configPath;
        }

        public Settings Load()
        {
            // A fresh XDocument is loaded on each call, so changes made to the file by other
            // writers are picked up.
            var appSettings = XDocument.Load(_configPath).Root.Element("appSettings");
            // Each section is passed a newly created default object. Some keys differ from the
            // property names: "Pop3Options" fills Pop3LegacyImportOrderOptions,
            // "TargetSystemConfig" fills TargetSystemOptions, and BulkSmtpConfig uses the same
            // SmtpConfig type as SmtpConfig. These keys must stay the same as the ones used in
            // Save.
            return new Settings
            {
                BookingOptions = appSettings.getSetting("BookingOptions", new BookingOptions()),
                CourseRequestOptions = appSettings.getSetting("CourseRequestOptions", new CourseRequestOptions()),
                ExportOptions = appSettings.getSetting("ExportOptions", new ExportOptions()),
                GlobalOptions = appSettings.getSetting("GlobalOptions", new GlobalOptions()),
                MandateOptions = appSettings.getSetting("MandateOptions", new MandateOptions()),
                NotificationOptions = appSettings.getSetting("NotificationOptions", new NotificationOptions()),
                Pop3LegacyImportOrderOptions = appSettings.getSetting("Pop3Options", new Pop3LegacyImportOrderOptions()),
                RabbitMqConfig = appSettings.getSetting("RabbitMqConfig", new RabbitMqConfig()),
                SearchOptions = appSettings.getSetting("SearchOptions", new SearchOptionsConfig()),
                SmtpConfig = appSettings.getSetting("SmtpConfig", new SmtpConfig()),
                BulkSmtpConfig = appSettings.getSetting("BulkSmtpConfig", new SmtpConfig()),
                TargetSystemOptions = appSettings.getSetting("TargetSystemConfig", new TargetSystemConfig()),
                TestOptions = appSettings.getSetting("TestOptions", new TestOptions()),
                UserAccountOptions = appSettings.getSetting("UserAccountOptions", new UserAccountOptions()),
                LecturerAccountOptions = appSettings.getSetting("LecturerAccountOptions", new LecturerAccountOptions()),
                ActionUrls = appSettings.getSetting("ActionUrls", new ActionUrls()),
                QrCodeOptions = appSettings.getSetting("QrCodeOptions", new QrCodeOptions()),
                AuditOptions = appSettings.getSetting("AuditOptions", new AuditOptions()),
            };
        }

        /// <summary>Writes the sections encrypted and leaves the given settings decrypted.</summary>
        public Settings Save(Settings settings)
        {
            // Encryption runs before the file is read, so every section written below holds its
            // encrypted form.
            settings.Encrypt();
            try
            {
                // The file is reloaded here instead of being built from scratch, so entries this
                // class does not handle stay untouched.
                var xmlDoc = XDocument.Load(_configPath);
                var appSettings = xmlDoc.Root.Element("appSettings");
                ConfigurationExtensions.saveSetting(appSettings, "BookingOptions", settings.BookingOptions);
                ConfigurationExtensions.saveSetting(appSettings, "CourseRequestOptions", settings.CourseRequestOptions);
                ConfigurationExtensions.saveSetting(appSettings, "ExportOptions", settings.ExportOptions);
                ConfigurationExtensions.saveSetting(appSettings, "GlobalOptions", settings.GlobalOptions);
                ConfigurationExtensions.saveSetting(appSettings, "MandateOptions", settings.MandateOptions);
                ConfigurationExtensions.saveSetting(appSettings, "NotificationOptions", settings.NotificationOptions);
                ConfigurationExtensions.saveSetting(appSettings, "Pop3Options", settings.Pop3LegacyImportOrderOptions);
                ConfigurationExtensions.saveSetting(appSettings, "RabbitMqConfig", settings.RabbitMqConfig);
                ConfigurationExtensions.saveSetting(appSettings, "SearchOptions", settings.SearchOptions);
                ConfigurationExtensions.saveSetting(appSettings, "SmtpConfig", settings.SmtpConfig);
                ConfigurationExtensions.saveSetting(appSettings, "BulkSmtpConfig", settings.BulkSmtpConfig);
                ConfigurationExtensions.saveSetting(appSettings, "TargetSystemConfig", settings.TargetSystemOptions);
                ConfigurationExtensions.saveSetting(appSettings, "TestOptions", settings.TestOptions);
                ConfigurationExtensions.saveSetting(appSettings, "UserAccountOptions", settings.UserAccountOptions);
                ConfigurationExtensions.saveSetting(appSettings, "LecturerAccountOptions", settings.LecturerAccountOptions);
                ConfigurationExtensions.saveSetting(appSettings, "ActionUrls", settings.ActionUrls);
                ConfigurationExtensions.saveSetting(appSettings, "QrCodeOptions", settings.QrCodeOptions);
                ConfigurationExtensions.saveSetting(appSettings, "AuditOptions", settings.AuditOptions);
                // Until this line runs, the changes exist only in memory. If an exception occurs
                // before it, the file stays unchanged.
                xmlDoc.Save(_configPath);
            }
            finally
            {
                // The finally block makes sure the caller's object is decrypted again even when
                // loading or saving the file throws.
                settings.Decrypt();
            }
            return settings;
        }
    }
}
