/*
 * Connects the LISSY database to the host in three steps. Register maps service interfaces to
 * their LISSY implementations in the Funq container, and LoadInstitution reads the institution's
 * address, contact data and active bank accounts. PostProcessSettings prepares the database and
 * the loaded settings. Three registrations depend on configuration: the lecturer repository
 * follows UseLissyLogins, and the user-account and course repositories are wrapped in caching
 * decorators unless their cache is disabled. PostProcessSettings creates two login rows on first
 * use, writes the connector login's id into the target-system options, may switch on
 * multi-tenancy, compares two directory settings and optionally sets up the cooperation portal.
 */
using System;
using System.Linq;
using Funq;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Caching;
using ServiceStack.OrmLite;
using cyvivan.Connect.LISSY.Repositories;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using weltanex.SqlTranslator;
using weltanex.Common;

namespace cyvivan.Connect.LISSY
{
    public partial class LissyPlugin : ICourseDbPlugin
    {
        /// <summary>
        /// Supplies the options that decide three registrations in Register, and is also passed
        /// directly to the cached course repository. Those choices are made once, when Register
        /// runs.
        /// </summary>
        readonly IConfigurationManager _configManager;

        public LissyPlugin(IConfigurationManager configManager)
        {
            _configManager = configManager;
        }

        /// <summary>
        /// RegisterAs maps an interface to a concrete class. RegisterAutoWired registers a class
        /// under its own type, so that factories and consumers can resolve that class directly.
        /// </summary>
        public void Register(IAppHost appHost)
        {
            var container = appHost.GetContainer();
            {
                // The hash provider is registered as one ready-made SaltedHash instance, not as a
                // type to construct.
                container.Register<IHashProvider>(new SaltedHash());

                container.RegisterAs<SqlTranslator, ISqlTranslator>();
                container.RegisterAs<LissyReportDataProvider, IReportDataProvider>();
                container.RegisterAs<LissyDataProvider, IDataProvider>();
                container.RegisterAs<MandateRepository, IMandateRepository>();

                // With UseLissyLogins the lecturer repository is the log-based one; otherwise the
                // plain LecturerRepository is used.
                if (_configManager.Settings.LecturerAccountOptions.UseLissyLogins)
                {
                    container.RegisterAs<LogBasedLecturerRepository, ILecturerRepository>();
                }
                else
                {
                    container.RegisterAs<LecturerRepository, ILecturerRepository>();
                }
                container.RegisterAs<UserSettingsRepository, IUserSettingsRepository>();
                container.RegisterAs<PushSubscriptionsRepository, IPushSubscriptionsRepository>();
                container.RegisterAs<DocumentExchangeRepository, IDocumentExchangeRepository>();
                container.RegisterAs<BranchRepository, IBranchRepository>();
                container.RegisterAs<OrganizationRepository, IOrganizationRepository>();
                if (_configManager.Settings.GlobalOptions.DisablePersonCache)
                {
                    container.RegisterAs<UserAccountRepository, IUserAccountRepository>();
                }
                else
                {
                    // The concrete repository is registered under its own type so that the factory
                    // below can resolve it and wrap it in the caching decorator. That decorator
                    // then answers IUserAccountRepository requests.
                    container.RegisterAutoWired<UserAccountRepository>();
                    container.Register<IUserAccountRepository>(c => new CachedUserAccountRepository(c.Resolve<UserAccountRepository>(), c.Resolve<ICacheClient>(), c.Resolve<IConfigurationManager>()));
                }
                if (_configManager.Settings.GlobalOptions.DisableCourseCache)
                {
                    container.RegisterAs<CourseRepository, ICourseRepository>();
                }
                else
                {
                    container.RegisterAutoWired<CourseRepository>();
                    // Uses the same decorator pattern as for user accounts, except that the
                    // configuration manager passed in is this plugin's field rather than one
                    // resolved from the container.
                    container.Register<ICourseRepository>(c => new CachedCourseRepository(c.Resolve<CourseRepository>(), c.Resolve<ICacheClient>(), _configManager));
                }
                container.RegisterAs<ReportRepository, IReportRepository>();
                container.RegisterAs<ReportPostProcessor, IReportPostProcessor>();
                container.RegisterAs<AttendanceRepository, IAttendanceRepository>();
                container.RegisterAs<ChatRepository, IChatRepository>();
                container.RegisterAs<BookingRepository, IBookingRepository>();
                container.RegisterAs<MaintenanceRepository, IMaintenanceRepository>();
                container.RegisterAs<LissyOrderRepository, IOrderRepository>();
                container.RegisterAs<CouponRepository, ICouponRepository>();
                container.RegisterAs<MailPostProcessor, IMailPostProcessor>();
                container.RegisterAs<NewsletterRepository, INewsletterRepository>();
                container.RegisterAs<ConfirmationRepository, IConfirmationRepository>();
                container.RegisterAs<AttachmentService, IAttachmentService>();
                container.RegisterAs<ImageRepository, IImageRepository>();
                container.RegisterAs<GeoRepository, IGeoRepository>();
                container.RegisterAs<VenueRepository, IVenueRepository>();
                // These three are registered only under their concrete types, so consumers must
                // depend on the classes themselves.
                container.RegisterAutoWired<FeesManager>();
                container.RegisterAutoWired<Repositories.CoopVendorRepository>();
                container.RegisterAutoWired<LecturerFeesManager>();
                container.RegisterAs<DiscountDetailsRepository, IDiscountDetailsRepository>();
                container.RegisterAs<QrCodeProcessor, IQrCodeProcessor>();                
            }
        }

        /// <summary>
        /// Returns an empty Institution, with BankAccounts left null, when no institution row has
        /// INST_STD set to J. Otherwise it fills name, address, contact data, homepage and bank
        /// accounts from that row.
        /// </summary>
        public Institution LoadInstitution(IOrmLiteDbContext dbContext)
        {
            var result = new Institution();
            var inst = dbContext.Connection.Single<INSTITUT>(x => x.INST_STD == "J");
            if (inst != null)
            {
                // The communication row is looked up by the institution's address id and supplies
                // only the homepage. When it is absent, Homepage stays unset.
                var kommunikationen = dbContext.Connection.Single<KOMMUNIKATION_DATA>(x => x.SID == inst.ADR_ADRESSEN_ID);
                result.Name = inst.INST_NAME1;
                result.Name2 = inst.INST_NAME2;
                // Street and StreetNumber are filled only when ParseStreet reports success.
                // Otherwise both stay null, and the raw INST_STRASSE value is not copied anywhere.
                if (inst.INST_STRASSE.ParseStreet(out string street, out string streetNumber))
                {
                    result.Street = street;
                    result.StreetNumber = streetNumber;
                }

                result.PostalCode = inst.INST_PLZO;
                result.City = inst.INST_ORT;
                result.Phone = inst.INST_TEL;
                result.Fax = inst.INST_FAX;
                result.Mail = inst.INST_EMAIL;
                if (kommunikationen != null)
                    result.Homepage = kommunikationen.INTERNET;

                // Selects bank accounts attached to addresses of this institution whose AKTIV flag
                // is J, sorted ascending by HAUPT. They are copied into BankAccounts in that
                // order.
                var q = dbContext.Connection.From<Bankkonten>()
                        .Join<ADRESSEN>((b, a) => (b.Adressen_ID == a.Id) && (a.SCHULEN_ID == inst.Id) && (b.AKTIV == "J"))
                        .OrderBy(b => b.HAUPT)
                        ;
                // The list is created before the loop, so an institution with no active accounts
                // yields an empty list rather than null.
                result.BankAccounts = new System.Collections.Generic.List<BankAccount>();
                foreach (var letzeBankverbindung in dbContext.Connection.Select(q))
                {
                    result.BankAccounts.Add(new BankAccount()
                    {
                        BankName = letzeBankverbindung.BANK,
                        BankCode = letzeBankverbindung.BLZ,
                        AccountNumber = letzeBankverbindung.Kontonummer,
                        Iban = letzeBankverbindung.IBAN,
                        Bic = letzeBankverbindung.BIC
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Shared by all instances. PostProcessSettings uses it for the multi-tenancy and
        /// directory-check messages.
        /// </summary>
        private static readonly ServiceStack.Logging.ILog s_log = ServiceStack.Logging.LogManager.GetLogger(typeof(LissyPlugin));

        /// <summary>
        /// Needs a reachable database, because it may insert login and group-link rows. It changes
        /// settings in place: it sets the connector login's id and possibly the multi-tenancy flag,
        /// and it runs the coop portal setup when that option is enabled.
        /// </summary>
        public void PostProcessSettings(IOrmLiteDbContext db, ServiceModel.Settings settings)
        {
            var log = db.Connection.Single<LOG>(x => x.LOG_NAME == "cyvivan.Connect");
            // The first run creates the "cyvivan.Connect" login and links it to the ITEM group when
            // that group exists. Later runs reuse the stored row and leave the group link alone.
            if (log == null)
            {
                log = new LOG
                {
                    Id = db.GetNextId(1),
                    LOG_NAME = "cyvivan.Connect",
                    WEB_ENABLED = false,
                    ROWID = Guid.NewGuid()
                };
                db.Connection.Insert(log);

                var BGRP_ITEM = db.Connection.Single<BGRP>(x => x.BGRP_BEZ == "ITEM");
                if (BGRP_ITEM != null)
                {
                    var rel = new BGRP_LOG
                    {
                        BGRP_ID = BGRP_ITEM.Id,
                        LOG_ID = log.Id,
                        ROWID = Guid.NewGuid()
                    };
                    db.Connection.Insert(rel);
                }
            }
            // log holds the connector login whether the row was found or just inserted, so the
            // target-system user id is set on every call.
            settings.TargetSystemOptions.UserId = log.Id.ToString();

            // The portal lecturer login is created the same way, but it gets no ITEM group link
            // and its id is not written into settings here.
            var kleiter = db.Connection.Single<LOG>(x => x.LOG_NAME == "cyvivan.Portal-Kursleitung");
            if (kleiter == null)
            {
                kleiter = new LOG
                {
                    Id = db.GetNextId(1),
                    LOG_NAME = "cyvivan.Portal-Kursleitung",
                    WEB_ENABLED = false,
                    ROWID = Guid.NewGuid()
                };
                db.Connection.Insert(kleiter);
            }

            // Config entry 100704 on the cyvivan.Connect login turns on multi-tenancy. A missing entry
            // or value counts as false, and the setting is never switched off here.
            var c2LEnableMultiTenancy = db.GetConf2Log(Constants.Config.Mandanten, log.Id);
            // CONFID logs as empty when no entry exists, which distinguishes a missing entry from
            // one that holds a false value.
            s_log.Debug($"Multi tenancy conf2log: {c2LEnableMultiTenancy?.CONFID}");
            if ((c2LEnableMultiTenancy?.VALUE).ToBoolean())
            {
                settings.GlobalOptions.EnableMultiTenancy = true;
                s_log.Info("Multi tenancy activated.");
            }


            // The path check is wrapped so that an exception from DirectoryToUri is only logged,
            // and the coop setup below still runs.
            try
            {
                // The comparison happens only when both directories are configured. Comparing
                // IsUnc catches a mix such as a \\server\share path next to a local D:\archive
                // path.
                if (!string.IsNullOrWhiteSpace(settings?.NotificationOptions?.LissyOleDirUnc))
                {
                    var lissyOleDirUri = PathHelper.DirectoryToUri(settings.NotificationOptions.LissyOleDirUnc);
                    if (!string.IsNullOrWhiteSpace(settings?.NotificationOptions?.MailArchiveDirectory))
                    {
                        var mailArchiveDirUri = PathHelper.DirectoryToUri(settings.NotificationOptions.MailArchiveDirectory);
                        // Mixed path kinds only produce a warning; neither setting is changed.
                        if (mailArchiveDirUri.IsUnc != lissyOleDirUri.IsUnc)
                        {
                            s_log.Warn("'LissyOleDirUnc' and 'MailArchiveDirectory' are of mixed type: They must either both be UNC paths or not at all.");
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                s_log.Error("Could not perform directory check.", ex);
            }

            // v2g cooperation stuff
            if (settings.ExportOptions.EnableV2GCooperation)
            {
                // Runs last, after both login rows exist and the multi-tenancy flag has been
                // decided.
                SetupCoopPortal(db);
            }
        }
    }
}
