/*
 * Runs the configuration tool's ServiceStack self-host. LoadConfig reads each option group from
 * the appSettings element of the config file, and LoadSettings stores the result on the host and
 * then calls Init. Init runs Configure, which copies those settings into a ConfigurationManager
 * and registers the database and data-provider services they select. Settings stay decrypted in
 * memory; SaveConfig encrypts them only while it writes them back under the same keys LoadConfig
 * reads, then decrypts them again. The config path is relative, so it is resolved against the
 * process's current directory.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Funq;
using log4net;
using cyvivan.Connect.Configuration.AnnotatedOptions;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.IO;
using ServiceStack.OrmLite;
using ServiceStack.VirtualPath;
using ConfigurationManager = cyvivan.Connect.ServiceInterface.ConfigurationManager;

namespace cyvivan.Connect.Configuration
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [SuppressMessage("ReSharper", "PossiblyMistakenUseOfParamsMethod")]
    internal class ConfigAppHost : AppSelfHostBase
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ConfigAppHost));

        /// <summary>
        /// This is a relative path, so XDocument.Load, XDocument.Save and Path.GetFullPath all
        /// resolve it against the current working directory. LoadConfig and SaveConfig both use
        /// this same file.
        /// </summary>
        public const string CONFIG_PATH = "cyvivan.Connect.exe.config";
        /// <summary>
        /// Computed once, from CONFIG_PATH, when the type is first used.
        /// </summary>
        private static readonly string s_currentDir = Path.GetDirectoryName(CONFIG_PATH);
        public static string CurrentDir
        {
            get { return s_currentDir; }
        }
        /// <summary>
        /// Must be set before Init, because Configure reads it. LoadSettings does this.
        /// </summary>
        public AnnotatedSettings AnnotatedSettings { get; set; }

        public ConfigAppHost()
            : base("HttpListener Self-Host", typeof (ConfigAppHost).Assembly)
        {
        }

        /// <summary>
        /// Called by ServiceStack during Init. It turns AnnotatedSettings into a
        /// ConfigurationManager and registers services in dependency order: connect state, then the
        /// connection factory that needs it, then the providers chosen by TargetType. If
        /// AnnotatedSettings is null here, the first property access throws.
        /// </summary>
        public override void Configure(Container container)
        {
            s_log.Debug("Start setting up container.");

            // The institution values are fixed in code here and are not read from the config file.
            var institution = new Institution()
            {
                Name = "CYVIVAN Demohausen",
                Name2 = "Ihr Bildungspartner",
                Street = "Musterallee",
                StreetNumber = "84b",
                PostalCode = "12345",
                City = "Demohausen",
                Country = "D",
                Phone = "01234 56789",
                Fax = "01234 567899",
                Mail = "info@example.com",
                Homepage = "http://www.cyvivan-demohausen.example",
                KindShort = "cyvivan",
                Kind = "Volkshochschule"
            };

            // Every constructor dependency is passed as null; only Institution and Settings are
            // filled. Booking, notification and QR-code options go through ConvertTo into
            // base-type instances. The other groups are assigned as the same annotated objects,
            // which derive from the base types.
            var configurationManager = new ConfigurationManager(null, null, null, null, null)
            {
                Institution = institution,
                Settings = new Settings()
                {
                    BookingOptions = this.AnnotatedSettings.BookingOptions.ConvertTo<BookingOptions>(),
                    BulkSmtpConfig = this.AnnotatedSettings.BulkSmtpConfig,
                    CourseRequestOptions = this.AnnotatedSettings.CourseRequestOptions,
                    ExportOptions = this.AnnotatedSettings.ExportOptions,
                    GlobalOptions = this.AnnotatedSettings.GlobalOptions,
                    LecturerAccountOptions = this.AnnotatedSettings.LecturerAccountOptions,
                    MandateOptions = this.AnnotatedSettings.MandateOptions,
                    NotificationOptions = this.AnnotatedSettings.NotificationOptions.ConvertTo<NotificationOptions>(),
                    Pop3LegacyImportOrderOptions = this.AnnotatedSettings.Pop3LegacyImportOrderOptions,
                    RabbitMqConfig = this.AnnotatedSettings.RabbitMqConfig,
                    SearchOptions = this.AnnotatedSettings.SearchOptions,
                    SmtpConfig = this.AnnotatedSettings.SmtpConfig,
                    TargetSystemOptions = this.AnnotatedSettings.TargetSystemOptions,
                    TestOptions = this.AnnotatedSettings.TestOptions,
                    UserAccountOptions = this.AnnotatedSettings.UserAccountOptions,
                    ActionUrls = this.AnnotatedSettings.ActionUrls,
                    QrCodeOptions = this.AnnotatedSettings.QrCodeOptions.ConvertTo<QrCodeOptions>(),
                    AuditOptions = this.AnnotatedSettings.AuditOptions,
                }
            };

            // Registered as one instance, so every resolve of IConfigurationManager returns this
            // same object.
            container.Register<IConfigurationManager>(configurationManager);

            // Files are served from the application base directory, which can differ from the
            // current directory used to find the config file.
            var fileSystemVirtualPathProvider = new FileSystemVirtualPathProvider(this, AppDomain.CurrentDomain.BaseDirectory);
            var cyvivanVirtualPathProvider = new cyvivanVirtualPathProvider(this, new IVirtualPathProvider[]
                {
                    fileSystemVirtualPathProvider
                });

            // Set on the host and also registered in the container, so the same provider is
            // reachable both ways.
            this.VirtualPathProvider = cyvivanVirtualPathProvider;
            container.Register<cyvivanVirtualPathProvider>(cyvivanVirtualPathProvider);

            // Created before the connection factory because both dialect providers take it as an
            // argument.
            var connectState = new cyvivanConnectState()
            {
                VendorId = "123"
            };

            container.Register<cyvivanConnectState>(connectState);

            // init connection factory
            if (configurationManager.Settings.TargetSystemOptions.DbType.IsOracle())
            {
                // For example, DbType OracleUnicode passes true as the second argument, and any
                // other Oracle type passes false.
                var dialectProvider = new cyvivanConnectOracleSqlDialectProvider(
                    connectState,
                    configurationManager.Settings.TargetSystemOptions.DbType == DbTypeEnum.OracleUnicode);
                // The third argument makes this dialect provider OrmLite's global one.
                var connectionFactory = new OrmLiteConnectionFactory(
                    configurationManager.Settings.TargetSystemOptions.ConnectionString,
                    dialectProvider,
                    true);

                // Registered under both the concrete type and IDbConnectionFactory, so a consumer
                // asking for either gets the same factory.
                container.Register<OrmLiteConnectionFactory>(connectionFactory);
                container.Register<IDbConnectionFactory>(connectionFactory);

                // The dialect helper always matches the dialect provider chosen in the same
                // branch.
                container.RegisterAutoWiredAs<OracleSqlDialectHelper, ISqlDialectHelper>();
            }
            else
            {
                // With the built-in defaults (DbType MSSQL, TargetType DEMO), Configure takes this
                // SQL Server branch and registers the Privoria providers.
                var dialectProvider = new cyvivanConnectSqlServerDialectProvider(connectState);
                var connectionFactory = new OrmLiteConnectionFactory(
                    configurationManager.Settings.TargetSystemOptions.ConnectionString,
                    dialectProvider,
                    true);

                container.Register<OrmLiteConnectionFactory>(connectionFactory);
                container.Register<IDbConnectionFactory>(connectionFactory);

                container.RegisterAutoWiredAs<MssqlSqlDialectHelper, ISqlDialectHelper>();
            }

            // Registered under both its type and its interface, like the connection factory.
            var dbContextFactory = new DbContextFactory(this);
            container.Register<DbContextFactory>(dbContextFactory);
            container.Register<IDbContextFactory>(dbContextFactory);

            container.RegisterAutoWired<AvailablePrinters>();

            // Only LISSY gets its own providers; every other target type, DEMO included, gets the
            // Privoria providers.
            if (configurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.LISSY)
            {
                // init LISSY providers
                container.RegisterAs<LISSY.ReportRepository, IReportRepository>();
                container.RegisterAs<LISSY.LissyReportDataProvider, IReportDataProvider>();
                container.RegisterAs<LISSY.LissyDataProvider, IDataProvider>();
                // The LISSY translator is registered as one ready-made instance, while the
                // Privoria branch lets the container build a DummySqlTranslator.
                container.Register<ISqlTranslator>(new LISSY.SqlTranslator());
            }
            else
            {
                // init Privoria providers
                container.RegisterAs<Privoria.ReportRepository, IReportRepository>();
                container.RegisterAs<Privoria.PrivoriaReportDataProvider, IReportDataProvider>();
                container.RegisterAs<Privoria.PrivoriaDataProvider, IDataProvider>();
                container.RegisterAs<DummySqlTranslator, ISqlTranslator>();
            }

            s_log.Debug("Container is set up.");
        }

        /// <summary>
        /// The order matters: the settings are stored on the host before Init, because Init runs
        /// Configure, which reads them. It returns the same object the host holds, so edits made to
        /// it are what SaveConfig can later write.
        /// </summary>
        public AnnotatedSettings LoadSettings()
        {
            AnnotatedSettings settings = LoadConfig();
            this.AnnotatedSettings = settings;

            s_log.Info("Start init of application host.");
            Init();
            s_log.Info("Init of application host complete.");

            return settings;
        }

        /// <summary>
        /// Builds the settings from the config file. Each group is read by key, with a default
        /// instance passed as the second argument. The result is then decrypted, and missing
        /// notification lists are filled with empty ones before the default bulk-mail jobs are
        /// added.
        /// </summary>
        private AnnotatedSettings LoadConfig()
        {
            string fullName = Path.GetFullPath(CONFIG_PATH);
            s_log.DebugFormat("Loading config file from disk: {0}", fullName);
            // Only the appSettings element under the document root is read; other parts of the
            // file are ignored here.
            XElement xmlAppSettings = XDocument.Load(CONFIG_PATH).Root.Element("appSettings");

            // Some keys differ from the property names: Pop3Options feeds
            // Pop3LegacyImportOrderOptions, and TargetSystemConfig feeds TargetSystemOptions.
            // SaveConfig must write the same keys, or saved values will not be read back.
            // MqEnabled is the only key read without a default argument.
            var configuration = new AnnotatedSettings()
            {
                EnableMQ = xmlAppSettings.getSetting<bool>("MqEnabled"),
                ListenToPort = xmlAppSettings.getSetting("HttpListenTo", "http://*:1337"),

                BookingOptions = xmlAppSettings.getSetting("BookingOptions",
                    new AnnotatedBookingOptions()
                    {
                        CheckBarredCustomers = true,
                        OverwriteMainBillingRecipient = true,
                        NewPersonInternalNote = "TN wurde durch cyvivan.Connect angelegt.",
                        BookingNote = "Internetanmeldung",
                        BookingSource = "I",
                        BarredCustomersHandlingStrategy = BarredCustomersHandlingStrategyEnum.BooksOnly,
                        FallbackPaymentMethod = "Ü",
                        DebitPaymentMethod = "L",
                        ShouldArchiveOrders = true,
                        OrderArchiveDirectory = "OrdersArchive",
                        OrderArchivePathStrategy= PathStrategy.GroupByMonth,
                        OrderXmlDirectory = "OrdersXml"
                    }),

                CourseRequestOptions = xmlAppSettings.getSetting("CourseRequestOptions", new AnnotatedCourseRequestOptions()),
                ExportOptions = xmlAppSettings.getSetting("ExportOptions",
                    new AnnotatedExportOptions()
                    {
                        Enabled = true,
                        UploadUserName = "meinevhsUserName",
                        UploadPassword = "meinevhsPassword"
                    }),

                GlobalOptions = xmlAppSettings.getSetting("GlobalOptions",
                    new AnnotatedGlobalOptions()
                    {
                        DefaultCulture = "de-DE"
                    }),

                MandateOptions = xmlAppSettings.getSetting("MandateOptions",
                    new AnnotatedMandateOptions()
                    {
                        AutoCreateMandate = MandateType.DirectDebit,
                        RequestMandate = MandateType.None
                    }),

                NotificationOptions = xmlAppSettings.getSetting("NotificationOptions",
                    new AnnotatedNotificationOptions()
                    {
                        MailArchiveDirectory = "MailArchive",
                        ShouldArchiveMails = true,
                        ShouldSendConfirmationMail = true,
                        ArchivePathStrategy = PathStrategy.GroupByMonth
                    }),

                Pop3LegacyImportOrderOptions = xmlAppSettings.getSetting("Pop3Options",
                    new AnnotatedPop3LegacyImportOrderOptions()
                    {
                        Enabled = false,
                        Server = "mail.localhost.de",
                        Port = 110,
                        User = "ctest@mail.de",
                        Password = "guest",
                        UseSSL = false,
                        PollingIntervalMin = 2
                    }),

                RabbitMqConfig = xmlAppSettings.getSetting("RabbitMqConfig",
                    new AnnotatedRabbitMqConfig()
                    {
                        Host = "192.168.1.1",
                        VirtualHost = "test",
                        Username = "guest",
                        Password = "guest",
                        Port = 5672,
                        EnableSSL = false,
                        SSLServerName = "VirtUbuntu"
                    }),

                SearchOptions = xmlAppSettings.getSetting("SearchOptions",
                    new AnnotatedSearchOptionsConfig()
                    {
                        NoSearch = false,
                        FindBankThreshold = 80,
                        FindPersonThreshold = 80
                    }),

                SmtpConfig = xmlAppSettings.getSetting("SmtpConfig",
                    new AnnotatedSmtpConfig()
                    {
                        Server = "smtp.localhost.com",
                        Port = 587,
                        UseSSL = true,
                        User = "user@mail.de",
                        Password = "userpassword"
                    }),

                BulkSmtpConfig = xmlAppSettings.getSetting("BulkSmtpConfig",
                    new AnnotatedSmtpConfig()
                    {
                        Server = "smtp.localhost.com",
                        Port = 587,
                        UseSSL = true,
                        User = "user@mail.de",
                        Password = "userpassword"
                    }),

                TargetSystemOptions = xmlAppSettings.getSetting("TargetSystemConfig",
                    new AnnotatedTargetSystemConfig()
                    {
                        TargetType = TargetSystemEnum.DEMO,
                        DbType = DbTypeEnum.MSSQL,
                        ConnectionString = @"Integrated Security=SSPI;Initial Catalog=db_name;Data Source=localhost\sqlserver;",
                        UserId = "WS",
                        MaxDbTransactionScope = DbTransactionScope.PerSession
                    }),

                TestOptions = xmlAppSettings.getSetting("TestOptions",
                    new AnnotatedTestOptions()
                    {
                        MockMailDelivery = false,
                        OverwriteMailTo = "info@mail.de",
                        RollbackRegistrations = false
                    }),

                UserAccountOptions = xmlAppSettings.getSetting("UserAccountOptions",
                    new AnnotatedUserAccountOptions
                    {
                        OrderRetentionYears = 2
                    }),

                LecturerAccountOptions = xmlAppSettings.getSetting("LecturerAccountOptions",
                    new AnnotatedLecturerAccountOptions()
                    {
                        DocumentsBasePath = "DocumentsArchive",
                    }),

                ActionUrls = xmlAppSettings.getSetting("ActionUrls", new AnnotatedActionUrls()),

                QrCodeOptions = xmlAppSettings.getSetting("QrCodeOptions",
                    new AnnotatedQrCodeOptions
                    {
                        SepaMandateFields = new List<SepaMandateFieldMapping>(),
                        WatchDirs = new List<Folder>(),
                        OleMappings = new List<Folder>()
                    }),

                AuditOptions = xmlAppSettings.getSetting("AuditOptions",
                    new AnnotatedAuditOptions
                    {
                        AuditPersistanceMode = AuditPersistanceMode.None
                    })
            };

            // Decrypt runs before the settings are used anywhere else, so the rest of the tool
            // sees plaintext values. SaveConfig reverses this with Encrypt while writing.
            s_log.Debug("Start decrypting config file");
            configuration.Decrypt();

            // A stored NotificationOptions can lack these lists. Empty lists are set so that
            // AddDefaultBulkMailJobs and later code can add to them without checking for null.
            if (configuration.NotificationOptions.BulkNotifications == null)
            {
                configuration.NotificationOptions.BulkNotifications = new List<SendBulkMails>();
            }

            if (configuration.NotificationOptions.MailNotificationRecipients == null)
            {
                configuration.NotificationOptions.MailNotificationRecipients = new List<MailNotificationRecipient>();
            }

            // The built-in bulk-mail jobs, disabled, for the administrator to enable; Speichern writes them for the service.
            configuration.NotificationOptions.AddDefaultBulkMailJobs();

            s_log.Debug("Loading config file complete.");
            return configuration;
        }

        /// <summary>
        /// Writes each settings group back into the existing config file under the keys LoadConfig
        /// reads. The settings object is encrypted for the write and decrypted again afterwards, so
        /// the caller keeps working with plaintext.
        /// </summary>
        public void SaveConfig(AnnotatedSettings settings)
        {
            s_log.Debug("Start saving config.");
            // Encrypt changes the object in place. The finally block decrypts it again whether the
            // write succeeds or throws.
            settings.Encrypt();
            try
            {
                // The existing file is reloaded, so everything outside these keys stays as it was;
                // only the listed keys are overwritten.
                var xmlDoc = XDocument.Load(CONFIG_PATH);
                XElement xmlAppSettings = xmlDoc.Root.Element("appSettings");

                // These are the same keys as in LoadConfig, including Pop3Options and
                // TargetSystemConfig. Each group is written from the property that LoadConfig
                // fills from that key.
                xmlAppSettings.saveSetting("MqEnabled", settings.EnableMQ);
                xmlAppSettings.saveSetting("HttpListenTo", settings.ListenToPort);

                xmlAppSettings.saveSetting("BookingOptions", settings.BookingOptions);
                xmlAppSettings.saveSetting("ExportOptions", settings.ExportOptions);
                xmlAppSettings.saveSetting("GlobalOptions", settings.GlobalOptions);
                xmlAppSettings.saveSetting("MandateOptions", settings.MandateOptions);
                xmlAppSettings.saveSetting("NotificationOptions", settings.NotificationOptions);
                xmlAppSettings.saveSetting("Pop3Options", settings.Pop3LegacyImportOrderOptions);
                xmlAppSettings.saveSetting("RabbitMqConfig", settings.RabbitMqConfig);
                xmlAppSettings.saveSetting("SearchOptions", settings.SearchOptions);
                xmlAppSettings.saveSetting("SmtpConfig", settings.SmtpConfig);
                xmlAppSettings.saveSetting("BulkSmtpConfig", settings.BulkSmtpConfig);
                xmlAppSettings.saveSetting("TargetSystemConfig", settings.TargetSystemOptions);
                xmlAppSettings.saveSetting("TestOptions", settings.TestOptions);
                xmlAppSettings.saveSetting("UserAccountOptions", settings.UserAccountOptions);
                xmlAppSettings.saveSetting("LecturerAccountOptions", settings.LecturerAccountOptions);
                xmlAppSettings.saveSetting("ActionUrls", settings.ActionUrls);
                xmlAppSettings.saveSetting("QrCodeOptions", settings.QrCodeOptions);
                xmlAppSettings.saveSetting("CourseRequestOptions", settings.CourseRequestOptions);
                xmlAppSettings.saveSetting("AuditOptions", settings.AuditOptions);

                // Saving is the last step, so nothing reaches disk until every key has been
                // written into the in-memory document.
                xmlDoc.Save(CONFIG_PATH);
                s_log.InfoFormat("Config saved to disk: {0}", CONFIG_PATH);
            }
            catch (Exception e)
            {
                // Any failure, whether in loading, writing a key or saving, is logged and rethrown
                // so the caller sees it. The finally block still runs before the exception leaves
                // this method.
                s_log.Error("Could not save config to disk.", e);
                throw;
            }
            finally
            {
                settings.Decrypt();
            }
        }
    }
}
