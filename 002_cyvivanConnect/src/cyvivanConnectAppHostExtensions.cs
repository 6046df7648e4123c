/*
 * Builds the service's dependency container from the loaded settings and returns a message service
 * that does the start-up work later. The settings are read first because the state, the SQL
 * dialect, the template repositories, the course-DB plug-in and the choice of workers all depend
 * on them. Nothing touches the database while registering. The database work sits in the
 * connectDatabase closure, which captures the configuration manager, the plug-in, the state and
 * the container, and runs only when the returned service starts. AddCronJobs turns the export and
 * notification schedules into queued messages, and OnStop writes the shared state back when the
 * host stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Funq;
using ServiceStack;
using ServiceStack.Caching;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.IO;
using ServiceStack.Logging;
using ServiceStack.Messaging;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.Validation;
using ServiceStack.VirtualPath;
using cyvivan.Connect.LISSY;
using cyvivan.Connect.MessageService;
using cyvivan.Connect.MQ;
using cyvivan.Connect.MqMessageService;
using cyvivan.Connect.NativeTypes;
using cyvivan.Connect.Privoria;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceInterface.Configuration.Taxes;
using cyvivan.Connect.ServiceInterface.Configuration.Tenancy;
using cyvivan.Connect.ServiceInterface.Feedback;
using cyvivan.Connect.ServiceInterface.Promotions;
using cyvivan.Connect.ServiceModel;
using ConfigurationManager = cyvivan.Connect.ServiceInterface.ConfigurationManager;

namespace cyvivan.Connect
{
    /// <summary>
    /// The composition root of the service. Its assembly holds the embedded templates (SqlTemplates,
    /// MailTemplates, ScriptTemplates below this namespace).
    /// </summary>
    public static class cyvivanConnectAppHostExtensions
    {
        /// <summary>
        /// Used by AddCronJobs and OnStop to log failures that they swallow instead of rethrowing.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(cyvivanConnectAppHostExtensions));

        /// <summary>
        /// Registers the settings (an ISettingsRepository already in the container, else the
        /// &lt;appSettings&gt; of the program's config file), the state, the database, the course-DB
        /// plug-in of TargetSystemOptions.TargetType, templates, mail, notifications and exports.
        /// Returns the message service: at its start one database context loads the institution and
        /// post-processes the settings, then the SQL job queue and, as enabled, the cron jobs, the MQ
        /// consumers and the QR-code watcher run.
        /// </summary>
        public static ICyvivanConnectMessageService ConfigureCyvivanConnectContainer(this IAppHost appHost, CancellationToken token, Container container,
            bool enableMq, Func<IAppHost, IVirtualPathProvider> resourcePathProviderFactory, bool enableCronJobs)
        {
            // A repository registered before this call wins. The same instance is registered again
            // below, so later resolvers see the source that was actually loaded.
            var settingsRepository = container.TryResolve<ISettingsRepository>()
                                     ?? new AppConfigSettingsRepository(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // The settings are loaded before anything else because every branch below reads them.
            // The template repositories are assigned further down, once the virtual path provider
            // exists.
            var configManager = new ConfigurationManager(settingsRepository, null, null, null, null);
            configManager.Load();
            var settings = configManager.Settings;
            var target = settings.TargetSystemOptions;
            container.Register<ISettingsRepository>(settingsRepository);
            container.Register<IConfigurationManager>(configManager);

            // Requests (HTTP, broker, job queue) read a GlobalId through its static Parse, the nullable form as that parse.
            JsConfig<GlobalId?>.DeSerializeFn = s => s?.ParseGlobalId();

            // A missing JwtSecret key leaves JwtHelper.Secret unchanged. It is only overwritten
            // when the key has a value.
            var jwtSecret = new AppSettings().Get<string>("JwtSecret", null);
            if (jwtSecret != null)
                JwtHelper.Secret = jwtSecret;

            // One state instance is shared by the dialect providers, the SQL message client and
            // the MQ worker. DbVersion and the item states stay unset until connectDatabase runs.
            // ConfigLoaded is set unconditionally because Load has already returned.
            var state = new cyvivanConnectState
            {
                Version = typeof(cyvivanConnectAppHostExtensions).Assembly.GetName().Version.ToString(),
                DbType = target.DbType,
                TargetSystemType = target.TargetType,
                StartupTimeUtc = DateTime.UtcNow,
                ConfigLoaded = true,
            };
            container.Register(state);

            // Embedded templates first, then the program folder, whose files override them.
            var providers = new List<IVirtualPathProvider>();
            // The resource factory is optional. With null, only the program-folder provider is
            // used.
            if (resourcePathProviderFactory != null)
                providers.Add(resourcePathProviderFactory(appHost));
            providers.Add(new FileSystemVirtualPathProvider(appHost, AppDomain.CurrentDomain.BaseDirectory));
            // One instance serves as the host's provider and is also registered in the container,
            // so the template repositories and other resolvers read the same files.
            var pathProvider = new cyvivanVirtualPathProvider(appHost, providers.ToArray());
            appHost.VirtualPathProvider = pathProvider;
            container.Register(pathProvider);
            container.Register<IPathProvider>(new PathProvider(AppDomain.CurrentDomain.BaseDirectory));

            // Each template repository reads through the combined provider. It is stored on
            // configManager and also registered by its own type. Only the SQL repository also
            // receives the target options.
            configManager.MailTemplates = new FileSystemMailTemplateRepository(pathProvider);
            configManager.SqlTemplates = new FileSystemSqlTemplateRepository(target, pathProvider);
            configManager.ReportTemplates = new FileSystemReportTemplateRepository(pathProvider);
            configManager.ScriptRepository = new FileSystemScriptRepository(pathProvider);
            container.Register(configManager.MailTemplates);
            container.Register(configManager.SqlTemplates);
            container.Register(configManager.ReportTemplates);
            container.Register(configManager.ScriptRepository);

            OrmLiteConnectionFactory connectionFactory;
            // Every DbType that is not Oracle falls to the SQL Server provider. For example,
            // OracleUnicode gives the Oracle provider with true, while any other Oracle type gives
            // false.
            if (target.DbType.IsOracle())
            {
                var dialectProvider = new cyvivanConnectOracleSqlDialectProvider(state, target.DbType == DbTypeEnum.OracleUnicode);
                // The last argument of OrmLiteConnectionFactory sets this dialect as OrmLite's
                // global dialect provider.
                connectionFactory = new OrmLiteConnectionFactory(target.ConnectionString, dialectProvider, true);
                container.RegisterAutoWiredAs<OracleSqlDialectHelper, ISqlDialectHelper>();
            }
            else
            {
                var dialectProvider = new cyvivanConnectSqlServerDialectProvider(state);
                connectionFactory = new OrmLiteConnectionFactory(target.ConnectionString, dialectProvider, true);
                container.RegisterAutoWiredAs<MssqlSqlDialectHelper, ISqlDialectHelper>();
            }
            // Registered under both the concrete type and the interface, so both resolve to the
            // same factory.
            container.Register(connectionFactory);
            container.Register<IDbConnectionFactory>(connectionFactory);
            var dbContextFactory = new DbContextFactory(appHost);
            container.Register(dbContextFactory);
            container.Register<IDbContextFactory>(dbContextFactory);

            // The in-process cache is shared through ICacheClient and passed directly to the
            // QR-code watcher.
            var cache = new MemoryCacheClient();
            container.Register<ICacheClient>(cache);

            ICourseDbPlugin plugin;
            // Only LISSY registers a local notification processor. For other targets nothing is
            // registered, so the notification manager's TryResolve later returns null.
            if (target.TargetType == TargetSystemEnum.LISSY)
            {
                plugin = new LissyPlugin(configManager);
                container.RegisterAutoWiredAs<WvNotificationProcessor, ILocalNotificationProcessor>();
            }
            else
            {
                plugin = new PrivoriaPlugin(configManager);
            }
            // The plug-in's own registrations run when the host loads its plug-ins, which is why
            // the database work below waits for the host start.
            appHost.Plugins.Add(plugin);

            // Runs when the host starts, after the plug-ins have registered their repositories and
            // database context: the first context connects the database (State.DatabaseConnected).
            void connectDatabase()
            {
                // All of these steps share one context. The institution is set on configManager
                // before PostProcessSettings and before the item states load.
                using (var db = dbContextFactory.CreateDbContext())
                {
                    configManager.Institution = plugin.LoadInstitution(db);
                    plugin.PostProcessSettings(db, settings);
                    // The version the update checks and version-bound queries read; too old a database stops the start.
                    state.DbVersion = container.Resolve<IMaintenanceRepository>().GetDbVersion(db, true);
                    // Only rows whose ExportTarget equals the configured export target are copied
                    // into the state. Rows for other targets are ignored.
                    foreach (var item in db.Connection.Select<ItemStates>(x => x.ExportTarget == settings.ExportOptions.ExportTarget))
                        state.SetItemState(item);
                }
                // Runs after the context is disposed, once the institution and the plug-in's
                // setting changes are in place.
                configManager.PostProcess();
            }

            container.RegisterAutoWired<AvailablePrinters>();
            container.RegisterAutoWiredAs<ListLabelReportingPdfCreator, IReportCreator>();
            container.RegisterAutoWiredAs<SmtpMailSender, IMailSender>();
            container.RegisterAutoWiredAs<VelocityMailCreator, IMailCreator>();
            container.RegisterAutoWiredAs<DataContextRepository, IDataContextRepository>();
            container.RegisterAutoWiredAs<RequestLogger, IRequestLogger>();
            container.RegisterAutoWiredAs<PushNotificationSender, IPushNotificationSender>();
            container.RegisterAutoWiredAs<TaxRateRepository, ITaxRateRepository>();
            container.RegisterAutoWiredAs<TenantMappingRepository, ITenantMappingRepository>();
            container.RegisterAutoWired<SearchHelper>();
            container.RegisterAutoWired<TmpIdsRepository>();
            container.RegisterAutoWired<MoodleHelper>();
            container.RegisterAutoWired<PromotionRepository>();
            container.RegisterAutoWired<PromotionUsageRepository>();
            container.RegisterAutoWired<PromotionValidator>();
            container.RegisterAutoWired<FeedbackQuestionRepository>();
            container.RegisterAutoWired<FeedbackResponseRepository>();
            // Validators are taken from the assembly of MaintenanceService. They take effect
            // through the ValidationFeature added next.
            container.RegisterValidators(typeof(MaintenanceService).Assembly);
            appHost.Plugins.Add(new ValidationFeature());
            appHost.Plugins.Add(new CustomNativeTypesFeature());

            // The job queue lives in the database through the connection factory. The same client
            // is used by the SQL worker, the QR-code watcher and ILocalMessageClient resolvers.
            var messageClient = new SqlMessageClient(connectionFactory, state, configManager);
            container.Register<ILocalMessageClient>(messageClient);
            container.RegisterAutoWiredAs<AsyncEmailSender, IAsyncEmailSender>();
            // One handler instance is shared by the SQL worker and the cron worker.
            var messageHandler = new DefaultMessageHandler<IMessage>();
            container.Register<IMessageHandler<IMessage>>(messageHandler);
            // Without an MQ server there is no export factory (its users report that).
            var exportMqServer = settings.ExportOptions.ExportMqServer ?? settings.RabbitMqConfig;
            if (!string.IsNullOrEmpty(exportMqServer.Host))
                container.Register<IExportMessageFactory>(new MqExportFactory(JsonMqClient.ToMqMessageFactory(exportMqServer)));

            // The notification processors are subscribed when the manager is first resolved, after
            // the plug-in has registered the repositories they use.
            container.Register<INotificationManager>(c =>
            {
                var manager = new NotificationManager { ConfigurationManager = configManager, EmailSender = c.Resolve<IAsyncEmailSender>() };
                manager.Subscribe(new SlackNotifier());
                // On a LISSY target this adds WvNotificationProcessor. Otherwise only
                // SlackNotifier receives notifications.
                var localProcessor = c.TryResolve<ILocalNotificationProcessor>();
                if (localProcessor != null)
                    manager.Subscribe(localProcessor);
                return manager;
            });

            // The SQL worker is always present. The cron, MQ and QR-code workers are added in that
            // order, only when their settings allow it.
            var workers = new List<IMessagingWorker> { new SqlMessagingWorker(messageClient, messageHandler) };
            if (enableCronJobs)
            {
                var cronJobs = new CronJobRepository();
                AddCronJobs(cronJobs, settings);
                workers.Add(new CronJobWorker(cronJobs, messageHandler));
            }
            // MQ needs both the caller's flag and a non-empty host. If enableMq is true but the
            // host is empty, the worker is skipped without any message.
            if (enableMq && !string.IsNullOrEmpty(settings.RabbitMqConfig.Host))
            {
                var busConfig = new MqBusConfiguration
                {
                    ConnectionFactory = JsonMqClient.ToMqMessageFactory(settings.RabbitMqConfig),
                    RequestHandler = new ServiceStackMqRequestHandler(),
                };
                // Every request type in Ping's assembly is registered as a broker request.
                busConfig.RegisterRequestsFromAssembly<Ping>(settings.RabbitMqConfig);
                workers.Add(new MqMessagingWorker(busConfig, state));
            }
            if (settings.QrCodeOptions.Enabled)
                workers.Add(new QrCodeWatcher(configManager, messageClient, cache));

            // connectDatabase is passed as a delegate, not called. It runs when the message
            // service starts, before the workers.
            return new cyvivanConnectMessageService(connectDatabase, workers);
        }

        /// <summary>One cron job per schedule that the settings turn on.</summary>
        private static void AddCronJobs(CronJobRepository cronJobs, Settings settings)
        {
            var export = settings.ExportOptions;
            // The same randomize flag applies to every job and is on unless the export options
            // disable it.
            var randomize = !export.DisableRandomizedCronJobs;

            void Add<T>(string name, bool enabled, string schedule, T request)
            {
                // A job that is disabled or has a blank schedule is skipped silently. For example,
                // a job with its flag on but an empty schedule never gets added.
                if (!enabled || string.IsNullOrWhiteSpace(schedule))
                    return;
                // AddJob throwing for one schedule is logged, so the remaining jobs and the
                // start-up go on without that job.
                try
                {
                    cronJobs.AddJob(name, new Message<T>(request), randomize, schedule);
                }
                catch (Exception ex)
                {
                    s_log.Error($"Cron job '{name}' has an invalid schedule '{schedule}' and does not run.", ex);
                }
            }

            // Sets the flags shared by both course exports and returns the base type, so the
            // callers cast back. Organizations are exported only when EnableOrganizationsExport is
            // set.
            CourseExportRequestBase Courses(CourseExportRequestBase request)
            {
                request.ToMqServer = true;
                request.ExportCategories = request.ExportCourses = request.ExportLecturers = request.ExportVenues = true;
                request.ExportOrganizations = export.EnableOrganizationsExport;
                return request;
            }

            Add("DiffExport", export.EnableScheduledDiffCourseUpdate, export.DiffCourseUpdateSchedule, (DiffExport)Courses(new DiffExport()));
            Add("FullExport", export.EnableScheduledFullCourseUpdate, export.FullCourseUpdateSchedule, (FullExport)Courses(new FullExport()));
            Add("DiffStatusExport", export.EnableScheduledFullCourseStatusUpdate, export.FullCourseStatusUpdateSchedule, new DiffStatusExport { ToMqServer = true });
            Add("DiffImageExport", export.EnableDiffImageUpload, export.DiffImageUploadSchedule, new DiffImageExport { ToMqServer = true });
            Add("FullContactExport", export.EnableFullContactExport, export.FullContactExportSchedule, new FullContactExport { ToMqServer = true });
            Add("DiffContactExport", export.EnableDiffContactExport, export.DiffContactExportSchedule, new DiffContactExport { ToMqServer = true });
            // The flag is inverted: ConfigExport is scheduled unless it is explicitly disabled,
            // given a non-blank schedule.
            Add("ConfigExport", !export.DisableSharedConfigExport, export.SharedConfigExportSchedule, new ConfigExport());
            Add("ExportPortalRegistrations", export.EnablePortalRegistrationsExport, export.PortalRegistrationsExportSchedule, new ExportPortalRegistrations());
            Add("WaitingListNotificationsDiff", settings.NotificationOptions.EnableWaitingListNotifications, settings.NotificationOptions.WaitingListNotificationSchedule, new WaitingListNotificationsDiff());
            // Safe() turns a null list into an empty one. Enabled != false makes a null Enabled
            // count as on. Each entry becomes its own job under its Name, with the entry itself as
            // the message body.
            foreach (var bulkMails in settings.NotificationOptions.BulkNotifications.Safe())
                Add(bulkMails.Name, bulkMails.Enabled != false, bulkMails.CronExpression, bulkMails);
        }

        /// <summary>
        /// The last step of the host's Stop, after the workers ended: the state (export statistics,
        /// vendor id ...) is saved to the database, from where the next start reads it.
        /// </summary>
        public static void OnStop(this ServiceStackHost appHost)
        {
            // Errors are logged and not rethrown, so the host's stop completes even when the state
            // cannot be written.
            try
            {
                appHost.ExecuteService(new SaveState());
            }
            catch (Exception ex)
            {
                s_log.Error("Could not save the state.", ex);
            }
        }
    }
}
