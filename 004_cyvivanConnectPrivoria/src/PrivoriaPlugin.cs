/*
 * Plugs the Privoria database into the host. Register installs global OrmLite insert and update
 * filters that stamp audit columns. It then wires the DbContext creator, repositories and services
 * into the Funq container, wrapping the user-account and course repositories in caching decorators
 * unless configuration turns caching off. LoadInstitution maps the first GRUNDSYS row to an
 * Institution and makes sure a "Web-Login" HLKOMMUNIKATION row exists. PostProcessSettings pulls a
 * discount switch and the rounding mode from the database into Settings, and may write extra-field
 * labels back to GRUNDSYS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Funq;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Caching;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public class PrivoriaPlugin : ICourseDbPlugin, IPlugin
    {
        public PrivoriaPlugin(IConfigurationManager configManager)
        {
            _configManager = configManager;
            // The user id is read once here, and each insert and update stamped by the filters in
            // Register uses this captured string, so later changes to the setting are not picked
            // up.
            _userId = configManager.Settings.TargetSystemOptions.UserId;
        }

        /// <summary>
        /// OrmLiteConfig filters are static, so assigning them here replaces any earlier filters
        /// and applies to all OrmLite inserts and updates in the process, not only those made by
        /// this plugin's repositories.
        /// </summary>
        public void Register(IAppHost appHost)
        {
            // Data Filters
            OrmLiteConfig.InsertFilter = (dbCmd, row) =>
            {
                // Rows with created-date columns get created and modified stamps with the same
                // time and user. Because of the else-if, a row implementing both interfaces is
                // handled only here, which still covers its modified columns.
                if (row is IHasCreatedDate hasCreatedDate)
                {
                    // DateTime.Now is local server time, not UTC.
                    hasCreatedDate.ERSTELLTAM = hasCreatedDate.BEARBDATUM = DateTime.Now;
                    hasCreatedDate.BEARBEITER = hasCreatedDate.ERSTELLTVON = _userId;
                }
                else if (row is IHasModifiedDate hasModifiedDate)
                {
                    hasModifiedDate.BEARBDATUM = DateTime.Now;
                    hasModifiedDate.BEARBEITER = _userId;
                }
            };

            OrmLiteConfig.UpdateFilter = (dbCmd, row) =>
            {
                // Updates reset only the modified stamp, and the created columns keep whatever
                // values the row object holds.
                if (row is IHasModifiedDate hasModifiedDate)
                {
                    hasModifiedDate.BEARBDATUM = DateTime.Now;
                    hasModifiedDate.BEARBEITER = _userId;
                }
            };

            var container = appHost.GetContainer();

            // The repositories cast the context to PrivoriaDbContext (DbContextFactory asks for this creator).
            container.Register<DbContextCreator>((factory, state, config, readOnly) => new PrivoriaDbContext(factory, state, config, readOnly));

            container.RegisterAutoWired<GlobalInfos>();

            container.Register<IHashProvider>(new PrivoriaHashProvider());

            container.RegisterAs<DummySqlTranslator, ISqlTranslator>();
            container.RegisterAs<PrivoriaReportDataProvider, IReportDataProvider>();
            container.RegisterAs<PrivoriaDataProvider, IDataProvider>();

            // With the person cache off, the interface maps straight to the database repository.
            // Otherwise the concrete repository is registered under its own type so the caching
            // decorator can resolve it, and the interface resolves to the decorator.
            if (_configManager.Settings.GlobalOptions.DisablePersonCache)
            {
                container.RegisterAs<UserAccountRepository, IUserAccountRepository>();
            }
            else
            {
                container.RegisterAutoWired<UserAccountRepository>();
                // This decorator takes the configuration manager from the container, while the
                // course decorator below gets the instance captured by the constructor.
                container.Register<IUserAccountRepository>(c => new CachedUserAccountRepository(c.Resolve<UserAccountRepository>(),
                                                                        c.Resolve<ICacheClient>(),
                                                                        c.Resolve<IConfigurationManager>()));
            }

            // Same decorator arrangement as for user accounts, switched by DisableCourseCache.
            if (_configManager.Settings.GlobalOptions.DisableCourseCache)
            {
                container.RegisterAs<CourseRepository, ICourseRepository>();
            }
            else
            {
                container.RegisterAutoWired<CourseRepository>();
                container.Register<ICourseRepository>(c => new CachedCourseRepository(c.Resolve<CourseRepository>(),
                                                                   c.Resolve<ICacheClient>(),
                                                                   _configManager));
            }

            container.RegisterAs<ReportRepository, IReportRepository>();
            container.RegisterAs<ReportPostProcessor, IReportPostProcessor>();

            // BookingRepository answers both IOrderRepository and IBookingRepository through two
            // separate registrations.
            container.RegisterAs<BookingRepository, IOrderRepository>();
            container.RegisterAs<BookingRepository, IBookingRepository>();
            container.RegisterAs<MaintenanceRepository, IMaintenanceRepository>();
            container.RegisterAs<MandateRepository, IMandateRepository>();
            container.RegisterAs<CouponRepository, ICouponRepository>();
            container.RegisterAs<LecturerRepository, ILecturerRepository>();
            container.RegisterAs<AttendanceRepository, IAttendanceRepository>();
            container.RegisterAs<ChatRepository, IChatRepository>();
            container.RegisterAs<UserSettingsRepository, IUserSettingsRepository>();
            container.RegisterAs<PushSubscriptionsRepository, IPushSubscriptionsRepository>();
            container.RegisterAs<DocumentExchangeRepository, IDocumentExchangeRepository>();
            container.RegisterAs<AttachmentService, IAttachmentService>();
            container.RegisterAs<BranchRepository, IBranchRepository>();
            container.RegisterAs<OrganizationRepository, IOrganizationRepository>();
            container.RegisterAs<ImageRepository, IImageRepository>();
            container.RegisterAs<GeoRepository, IGeoRepository>();
            container.RegisterAs<VenueRepository, IVenueRepository>();
            container.RegisterAs<DiscountDetailsRepository, IDiscountDetailsRepository>();
            container.RegisterAs<MailPostProcessor, IMailPostProcessor>();
            container.RegisterAs<NewsletterRepository, INewsletterRepository>();
            container.RegisterAs<ConfirmationRepository, IConfirmationRepository>();
        }

        /// <summary>
        /// Builds the Institution from the first GRUNDSYS row. With no row, the result keeps
        /// default values and BankAccounts stays unset. It also writes to the database, inserting
        /// the Web-Login row when it is missing.
        /// </summary>
        public Institution LoadInstitution(IOrmLiteDbContext dbContext)
        {
            var result = new Institution();

            var sys = dbContext.Connection.Select<GRUNDSYS>().FirstOrDefault();
            if (sys != null)
            {
                result.KindShort = sys.VHSKURZ;
                result.Kind = sys.VHSLANG;
                // ReSharper disable once PossibleNullReferenceException
                if (sys.VHSLANG?.Contains(sys.VHSBEZ ?? string.Empty) ?? false)
                {
                    // VHSLANG is used alone when it already contains VHSBEZ, and a null VHSBEZ
                    // counts as empty, which any non-null VHSLANG contains. Example: VHSLANG
                    // "Alpha City" with VHSBEZ "City" gives "Alpha City", while VHSBEZ "North"
                    // takes the else branch and gives "Alpha City North".
                    result.Name = sys.VHSLANG;
                }
                else
                {
                    // A null VHSLANG also lands here and interpolates as empty, so the name starts
                    // with a space before VHSBEZ.
                    result.Name = $"{sys.VHSLANG} {sys.VHSBEZ}";
                }

                result.Name2 = sys.VHSBEZ2;

                // Street and StreetNumber stay unset when ParseStreet returns false.
                if (sys.VHSSTR.ParseStreet(out var street, out var streetNumber))
                {
                    result.Street = street;
                    result.StreetNumber = streetNumber;
                }

                // PostalCode and City are both parsed from the single VHSORT column.
                result.PostalCode = sys.VHSORT.ParsePostalCode();
                result.City = sys.VHSORT.ParseCity();
                result.State = sys.BUNDESLAND;

                result.Phone = sys.VHSTEL;
                result.Fax = sys.VHSFAX;
                result.Mail = sys.VHSINET;
                result.Homepage = sys.VHSHOMEPAGE;

                // Up to three accounts are added in slot order, and a slot is included only when
                // its account number is non-empty; a bank name or code alone does not create an
                // entry.
                result.BankAccounts = new List<BankAccount>();

                if (!string.IsNullOrEmpty(sys.VHSKTO1))
                {
                    result.BankAccounts.Add(new BankAccount
                    {
                        BankName = sys.VHSBANK1,
                        BankCode = sys.VHSBLZ1,
                        AccountNumber = sys.VHSKTO1
                    });
                }

                if (!string.IsNullOrEmpty(sys.VHSKTO2))
                {
                    result.BankAccounts.Add(new BankAccount
                    {
                        BankName = sys.VHSBANK2,
                        BankCode = sys.VHSBLZ2,
                        AccountNumber = sys.VHSKTO2
                    });
                }

                if (!string.IsNullOrEmpty(sys.VHSKTO3))
                {
                    result.BankAccounts.Add(new BankAccount
                    {
                        BankName = sys.VHSBANK3,
                        BankCode = sys.VHSBLZ3,
                        AccountNumber = sys.VHSKTO3
                    });
                }
            }

            // Single returns null when no row has this Bezeichner, and then a default row is
            // created.
            var extendedSettings = dbContext.Connection.Single<HLKOMMUNIKATION>(x => x.Bezeichner == "Web-Login");
            if (extendedSettings == null)
            {
                // The id comes from GetNextId, and Sort is the current row count plus one, placing
                // the row after existing ones: with 4 rows, Sort becomes 5.
                extendedSettings = new HLKOMMUNIKATION
                    {
                        ID = dbContext.GetNextId<HLKOMMUNIKATION>(),
                        Bezeichner = "Web-Login",
                        Art = "I",
                        Druck = string.Empty,
                        Vorschlag = "N",
                        Sort = (int)(dbContext.Connection.Count<HLKOMMUNIKATION>() + 1)
                    };

                // selectIdentity is false because the ID was assigned explicitly above.
                dbContext.Connection.Insert(extendedSettings, selectIdentity: false);
            }

            return result;
        }

        /// <summary>
        /// Overrides parts of the loaded Settings from database values and may persist label
        /// changes back to the GRUNDSYS row.
        /// </summary>
        public void PostProcessSettings(IOrmLiteDbContext dbContext, Settings settings)
        {
            bool saveConfig = false;

            var s525 = dbContext.Connection.Single<string>("select S525 from switch");
            // The discount flag is set from the switch table whether or not a GRUNDSYS row exists.
            settings.BookingOptions.EnableCourseSpecificDiscounts = s525.ToBoolean();

            var sys = dbContext.Connection.Select<GRUNDSYS>().FirstOrDefault();
            if (sys != null)
            {
                // Labels are examined only when at least one of the four free-field usages is not
                // None.
                bool anyTakeOver =
                    settings.BookingOptions.PrivoriaFreeField1Usage != PrivoriaBelegungExtraFieldUsageMode.None ||
                    settings.BookingOptions.PrivoriaFreeField2Usage != PrivoriaBelegungExtraFieldUsageMode.None ||
                    settings.BookingOptions.PrivoriaFreeField3Usage != PrivoriaBelegungExtraFieldUsageMode.None ||
                    settings.BookingOptions.PrivoriaFreeField4Usage != PrivoriaBelegungExtraFieldUsageMode.None;

                if (anyTakeOver)
                {
                    // The non-short-circuit | makes all four calls run even after one returns
                    // true; with || the later fields would be skipped and their labels never
                    // filled.
                    saveConfig =
                        saveConfig |
                        setExtraFieldLabel(settings.BookingOptions.PrivoriaFreeField1Usage,
                                           sys.HistorieKrit1,
                                           s => sys.HistorieKrit1 = s,
                                           t => sys.BTyp1 = t) |
                        setExtraFieldLabel(settings.BookingOptions.PrivoriaFreeField2Usage,
                                           sys.HistorieKrit2,
                                           s => sys.HistorieKrit2 = s,
                                           t => sys.BTyp2 = t) |
                        setExtraFieldLabel(settings.BookingOptions.PrivoriaFreeField3Usage,
                                           sys.HistorieKrit3,
                                           s => sys.HistorieKrit3 = s,
                                           t => sys.BTyp3 = t) |
                        setExtraFieldLabel(settings.BookingOptions.PrivoriaFreeField4Usage,
                                           sys.HistorieKrit4,
                                           s => sys.HistorieKrit4 = s,
                                           t => sys.BTyp4 = t);

                    // GRUNDSYS is saved only when at least one label was filled in.
                    if (saveConfig)
                    {
                        dbContext.Connection.Save(sys);
                    }
                }

                // Rounding comes from the database only when RUNDUNG has a value and
                // UseSystemRoundingMode is on. The integer is cast directly to FeesRoudingMode, so
                // the stored numbers must match the enum's values.
                if (sys.RUNDUNG.HasValue)
                {
                    if (settings.BookingOptions.UseSystemRoundingMode)
                    {
                        var mode = sys.RUNDUNG.ToInt();
                        settings.BookingOptions.FeesRoudingMode = (FeesRoudingMode)mode;
                    }
                }
            }
        }

        /// <summary>
        /// Fills an empty label for the Tan and BookingType modes and reports whether it changed
        /// anything. An existing label is never overwritten, and any other mode returns false. Both
        /// handled modes set the type to "T".
        /// </summary>
        private static bool setExtraFieldLabel(PrivoriaBelegungExtraFieldUsageMode mode,
                                               string currentLabel,
                                               Action<string> labelSetter,
                                               Action<string> typeSetter)
        {
            switch (mode)
            {
                case PrivoriaBelegungExtraFieldUsageMode.Tan when string.IsNullOrEmpty(currentLabel):
                    labelSetter("Internet-TAN");
                    typeSetter("T");
                    return true;

                case PrivoriaBelegungExtraFieldUsageMode.BookingType when string.IsNullOrEmpty(currentLabel):
                    labelSetter("Internet-Modus");
                    typeSetter("T");
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Read again in Register to choose the cache modes and to build the course decorator.
        /// </summary>
        private IConfigurationManager _configManager;
        private readonly string _userId;
    }

    /// <summary>
    /// Registered as IDataProvider in Register; it only passes the dialect helper to
    /// DataProviderBase.
    /// </summary>
    public class PrivoriaDataProvider : DataProviderBase
    {
        public PrivoriaDataProvider(ISqlDialectHelper sqlDialectHelper)
            : base(sqlDialectHelper)
        {
        }
    }
}
