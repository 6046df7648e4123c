/*
 * Checks the LISSY plug-in in three ways: its service registrations, how it reads the institution,
 * and how it post-processes settings. PluginHost is a minimal ServiceStack host. Its Configure
 * registers what the plug-in depends on from a LissyDatabase, then adds the plug-in, so host.Init
 * runs the plug-in's registration against a real container. The other two tests call
 * LoadInstitution and PostProcessSettings directly on a plug-in instance. Both seed LISSY tables
 * first, then assert on the returned object, the mutated settings or the rows written back.
 */
using System;
using System.IO;
using System.Linq;
using cyvivan.Connect.LISSY;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Funq;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Data;
using ServiceStack.IO;
using ServiceStack.OrmLite;
using ServiceStack.VirtualPath;
using Xunit;

namespace Backend.Tests.Lissy
{
    /// <summary>Job 62: the LISSY plug-in registers its repositories, loads the institution and post-processes the settings.</summary>
    [Collection(TestDatabases.Lissy)]
    public class LissyPluginTests
    {
        /// <summary>
        /// Self-contained host that feeds a LissyDatabase's configuration, state and connection
        /// factory into the container.
        /// </summary>
        private sealed class PluginHost : ServiceStackHost
        {
            private readonly LissyDatabase _lissy;

            public PluginHost(LissyDatabase lissy) : base("LISSY plug-in test") { _lissy = lissy; }

            /// <summary>What the composition root registers before the plug-in.</summary>
            public override void Configure(Container container)
            {
                // The same objects the test's LissyDatabase holds are registered, so settings
                // changed on it before Init are the ones the plug-in sees.
                container.Register<IConfigurationManager>(_lissy.ConfigManager);
                container.Register(_lissy.State);
                container.Register(_lissy.Factory);
                container.Register<IDbConnectionFactory>(_lissy.Factory);
                // The concrete factory is registered first and the interface resolves that same
                // instance, so both lookups share one object.
                container.Register(new DbContextFactory(this));
                container.Register<IDbContextFactory>(container.Resolve<DbContextFactory>());
                container.Register(new cyvivanVirtualPathProvider(this, new ResourceVirtualPathProvider(this, typeof(cyvivan.Connect.cyvivanConnectAppHostExtensions))));
                // The path provider points at the temp folder, so nothing is written into the
                // test's working directory.
                container.Register<IPathProvider>(new PathProvider(Path.GetTempPath()));
                container.RegisterAutoWiredAs<MssqlSqlDialectHelper, ISqlDialectHelper>();
                // The plug-in is added inside Configure, so its registration runs as part of
                // host.Init.
                Plugins.Add(new LissyPlugin(_lissy.ConfigManager));
            }
        }

        [Fact]
        public void RegisterBindsEveryRepositoryInterface()
        {
            using (var lissy = new LissyDatabase())
            using (var host = new PluginHost(lissy))
            {
                // Set to an existing folder before Init, so the value is in place when the plug-in
                // registers its services.
                lissy.ConfigManager.Settings.NotificationOptions.LissyOleDirUnc = Path.GetTempPath();
                host.Init();

                var registered = new[]
                {
                    typeof(IHashProvider), typeof(ISqlTranslator), typeof(IReportDataProvider), typeof(IDataProvider), typeof(IMandateRepository),
                    typeof(ILecturerRepository), typeof(IUserSettingsRepository), typeof(IPushSubscriptionsRepository), typeof(IDocumentExchangeRepository),
                    typeof(IBranchRepository), typeof(IOrganizationRepository), typeof(IUserAccountRepository), typeof(ICourseRepository),
                    typeof(IReportRepository), typeof(IReportPostProcessor), typeof(IAttendanceRepository), typeof(IChatRepository),
                    typeof(IBookingRepository), typeof(IMaintenanceRepository), typeof(IOrderRepository), typeof(ICouponRepository),
                    typeof(IMailPostProcessor), typeof(INewsletterRepository), typeof(IConfirmationRepository), typeof(IAttachmentService),
                    typeof(IImageRepository), typeof(IGeoRepository), typeof(IVenueRepository), typeof(FeesManager),
                    typeof(cyvivan.Connect.LISSY.Repositories.CoopVendorRepository), typeof(LecturerFeesManager), typeof(IDiscountDetailsRepository), typeof(IQrCodeProcessor),
                };
                // TryResolve returns null for anything not registered; collecting the names makes
                // a failure list every missing type at once.
                var unresolved = registered.Where(t => host.Container.TryResolve(t) == null).Select(t => t.Name).ToList();

                Assert.Empty(unresolved);
                // The account repository resolves to its caching implementation.
                Assert.IsType<CachedUserAccountRepository>(host.Container.Resolve<IUserAccountRepository>());
                Assert.IsType<BookingRepository>(host.Container.Resolve<IBookingRepository>());
            }
        }

        [Fact]
        public void LoadInstitutionReadsTheStandardInstituteWithItsActiveAccounts()
        {
            using (var lissy = new LissyDatabase())
            {
                // Institute 2 is the standard one ('J'), and its phone and email are the ones
                // expected.
                lissy.Exec("insert into INSTITUT_DATA (INST_ID, INST_STD, INST_TEL, INST_EMAIL) values (1, 'N', '0711 9', 'alt@vhs.example'), (2, 'J', '0711 1', 'info@vhs.example')");
                // Addresses hang off the institute through SCHULEN_ID; address 10 belongs to
                // institute 2 and address 11 to institute 1.
                lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, SCHULEN_ID, FIRMA1, STRASSE, PLZ, ORT) values (10, 2, 'VHS Musterstadt', 'Hauptstraße 5', '70173', 'Musterstadt'), (11, 1, 'Alte VHS', 'Weg 1', '1', 'X')");
                // Of these accounts, 20 and 21 are active on address 10; 22 is inactive and 23
                // belongs to the other institute, so only the first two should appear.
                lissy.Exec("insert into BANKKONTEN (BANKKONTEN_ID, ADRESSEN_ID, BANK, IBAN, AKTIV, HAUPT) values " +
                           "(20, 10, 'Volksbank', 'DE1', 'J', 'J'), (21, 10, 'Sparkasse', 'DE2', 'J', 'N'), (22, 10, 'Geschlossen', 'DE3', 'N', 'N'), (23, 11, 'Fremd', 'DE4', 'J', 'N')");

                var institution = new LissyPlugin(lissy.ConfigManager).LoadInstitution(lissy.Db);

                Assert.Equal("VHS Musterstadt", institution.Name);
                // "Hauptstraße 5" is expected to be split into street and house number.
                Assert.Equal("Hauptstraße", institution.Street);
                Assert.Equal("5", institution.StreetNumber);
                Assert.Equal("0711 1", institution.Phone);
                Assert.Equal("info@vhs.example", institution.Mail);
                Assert.Equal(new[] { "Volksbank", "Sparkasse" }, institution.BankAccounts.Select(b => b.BankName));
            }
        }

        [Fact]
        public void PostProcessSettingsCreatesThePortalLoginsOnceAndReadsMultiTenancy()
        {
            using (var lissy = new LissyDatabase())
            {
                // Group 5, 'ITEM', is the one the Connect login is expected to be added to.
                lissy.Exec("insert into BGRP (BGRP_ID, BGRP_BEZ) values (5, 'ITEM')");
                // With this configuration row set to 'J', multi-tenancy is expected to be switched
                // on.
                lissy.Exec("insert into CONF2LOG (CONFID, LOGID, VALUE) values (100704, null, 'J')");
                var settings = lissy.ConfigManager.Settings;
                // Turning on this export option is expected to produce the internal category
                // linked to mask 7.
                settings.ExportOptions.EnableV2GCooperation = true;
                var plugin = new LissyPlugin(lissy.ConfigManager);

                // Called twice on purpose: every count below must still be 1, so a second run must
                // not create duplicate logins, group links or categories.
                plugin.PostProcessSettings(lissy.Db, settings);
                plugin.PostProcessSettings(lissy.Db, settings);

                var connectId = lissy.Scalar<int>("select LOG_ID from LOG where LOG_NAME = 'cyvivan.Connect'");
                // The connector's target-system user id becomes the LOG_ID of the
                // 'cyvivan.Connect' login.
                Assert.Equal(connectId.ToString(), settings.TargetSystemOptions.UserId);
                Assert.Equal(1, lissy.Scalar<int>("select count(*) from LOG where LOG_NAME = 'cyvivan.Portal-Kursleitung'"));
                Assert.Equal(1, lissy.Scalar<int>("select count(*) from BGRP_LOG where BGRP_ID = 5 and LOG_ID = @connectId", new { connectId }));
                Assert.True(settings.GlobalOptions.EnableMultiTenancy);
                Assert.Equal(1, lissy.Scalar<int>("select count(*) from KAT k inner join KAT2MSK m on m.KAT_ID = k.KAT_ID and m.MSK_ID = 7 where k.meta = '__internal__vhskoop'"));
            }
        }
    }
}
