/*
 * Checks PrivoriaPlugin through a PrivoriaHost. One test confirms that every service interface it
 * registers resolves from the container. The other confirms that LoadInstitution maps the GRUNDSYS
 * row into an institution with split address fields and bank accounts. xUnit creates a new class
 * instance for each test, so each test builds its own host on the privoria_plugin database and
 * disposes it through Dispose.
 */
using System;
using System.Linq;
using cyvivan.Connect.Privoria;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using ServiceStack.Auth;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Privoria
{
    public class PrivoriaPluginTests : IDisposable
    {
        private readonly PrivoriaHost _host = new PrivoriaHost("privoria_plugin");

        [Fact]
        public void RegisterResolvesEveryInterfaceItRegisters()
        {
            var types = new[]
            {
                typeof(GlobalInfos), typeof(DbContextCreator), typeof(IHashProvider), typeof(ISqlTranslator), typeof(IReportDataProvider),
                typeof(IDataProvider), typeof(IUserAccountRepository), typeof(ICourseRepository), typeof(IReportRepository),
                typeof(IReportPostProcessor), typeof(IOrderRepository), typeof(IBookingRepository), typeof(IMaintenanceRepository),
                typeof(IMandateRepository), typeof(ICouponRepository), typeof(ILecturerRepository), typeof(IAttendanceRepository),
                typeof(IChatRepository), typeof(IUserSettingsRepository), typeof(IPushSubscriptionsRepository),
                typeof(IDocumentExchangeRepository), typeof(IAttachmentService), typeof(IBranchRepository), typeof(IOrganizationRepository),
                typeof(IImageRepository), typeof(IGeoRepository), typeof(IVenueRepository), typeof(IDiscountDetailsRepository),
                typeof(IMailPostProcessor), typeof(INewsletterRepository), typeof(IConfirmationRepository),
            };

            // TryResolve returns null instead of throwing, so all missing registrations are
            // gathered and the failure lists every name at once.
            var unresolved = types.Where(t => _host.Container.TryResolve(t) == null).Select(t => t.Name).ToList();

            Assert.Empty(unresolved);
            // The interface resolves to the caching CachedUserAccountRepository, not to the plain
            // UserAccountRepository.
            Assert.IsType<CachedUserAccountRepository>(_host.Resolve<IUserAccountRepository>());
            // The context from the host's factory must be the Privoria-specific type.
            using (var dbContext = _host.CreateDbContext())
                Assert.IsType<PrivoriaDbContext>(dbContext);
        }

        [Fact]
        public void LoadInstitutionReadsInstitutionAndBankAccountsFromGrundsys()
        {
            using (var dbContext = _host.CreateDbContext())
            {
                // Clearing GRUNDSYS leaves the row inserted below as the only one LoadInstitution
                // can read.
                dbContext.Connection.ExecuteSql("DELETE FROM GRUNDSYS");
                dbContext.Connection.Insert(new GRUNDSYS
                {
                    VHSKURZ = "VHS", VHSLANG = "Volkshochschule", VHSBEZ = "Musterstadt", VHSBEZ2 = "Bildungszentrum",
                    VHSSTR = "Hauptstraße 12a", VHSORT = "12345 Musterstadt", VHSTEL = "0123 4567", VHSINET = "info@vhs.example",
                    VHSKTO1 = "111", VHSBANK1 = "Sparkasse", VHSBLZ1 = "10010010",
                    VHSBANK2 = "ohne Konto",
                    VHSKTO3 = "333", VHSBANK3 = "Volksbank", VHSBLZ3 = "30030030",
                });

                // A separate plug-in instance over the same ConfigurationManager reads through
                // this test's context.
                var institution = new PrivoriaPlugin(_host.ConfigurationManager).LoadInstitution(dbContext);

                Assert.Equal("Volkshochschule Musterstadt", institution.Name);
                Assert.Equal("Bildungszentrum", institution.Name2);
                // VHSSTR "Hauptstraße 12a" is split at the space into Street and StreetNumber.
                Assert.Equal("Hauptstraße", institution.Street);
                Assert.Equal("12a", institution.StreetNumber);
                // VHSORT "12345 Musterstadt" is split the same way into PostalCode and City.
                Assert.Equal("12345", institution.PostalCode);
                Assert.Equal("Musterstadt", institution.City);
                Assert.Equal("info@vhs.example", institution.Mail);
                // Slot 2 has only VHSBANK2, with no account number or bank code, and it is absent
                // from the result. Slots 1 and 3 keep their order.
                Assert.Equal(new[] { "111/Sparkasse/10010010", "333/Volksbank/30030030" },
                    institution.BankAccounts.Select(b => $"{b.AccountNumber}/{b.BankName}/{b.BankCode}"));
                // After loading, exactly one HLKOMMUNIKATION row with Bezeichner "Web-Login"
                // exists.
                Assert.Equal(1, dbContext.Connection.Count<HLKOMMUNIKATION>(k => k.Bezeichner == "Web-Login"));
            }
        }

        public void Dispose() => _host.Dispose();
    }
}
