/*
 * Runs SqlMigrationRunner against freshly created schemas and checks what the migrations leave
 * behind: the VersionInfo table, tables, columns and a sequence. MigrateToLatest returns an info
 * whose OldVersion and TargetVersion show three things: a fresh schema starts at 0, a second run
 * stays at the top version, and a run after DowngradeTo resumes from the downgrade target. The
 * last test shows that an unreachable server surfaces as SqlSetupMigrationException.
 */
using System;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceInterface.Migrations;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.Migrations
{
    /// <summary>
    /// Tests in the TestDatabases.Lissy collection never run in parallel with each other under
    /// xUnit.
    /// </summary>
    [Collection(TestDatabases.Lissy)]
    public class SqlMigrationRunnerTests
    {
        /// <summary>
        /// Every test that migrates to the top compares against this value, so it has to be raised
        /// whenever a migration is added.
        /// </summary>
        private const long Latest = 118;

        [Fact]
        public void LissyMigratesToLatestOnceAndStampsChangedCourses()
        {
            var config = TestDatabases.CreateLissySchema();

            var info = SqlMigrationRunner.MigrateToLatest(config);

            Assert.Equal(0, info.OldVersion);
            Assert.Equal(Latest, info.TargetVersion);
            // Convert.ToInt64 lets the comparison with the long constant hold whatever numeric
            // type Scalar returns for MAX.
            Assert.Equal(Latest, Convert.ToInt64(TestDatabases.Scalar(config, "SELECT MAX(Version) FROM VersionInfo")));
            // The expected value is 1L, so each assertion holds only when Scalar yields COUNT(*)
            // as a boxed long equal to one.
            foreach (var table in new[] { "ITEM_ORDERS", "ITEM_ATTS", "ITEM_JOBS", "ITEM_WEB_CHANGES", "ITEM_CONFIRMATIONS", "ITEM_PORTAL_ORDERS" })
                Assert.Equal(1L, TestDatabases.Scalar(config, $"SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = '{table}'"));
            Assert.Equal(1L, TestDatabases.Scalar(config, "SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'LOG' AND column_name = 'WEB_PASSWORD'"));

            // M14: the course's ModifiedDate follows every change.
            TestDatabases.Scalar(config, "INSERT INTO KURS (KURS_ID, TITEL1) VALUES (1, 'Aquarell')");
            // The insert sets no ModifiedDate, so a non-null DateTime here has to come from the
            // migrated schema itself.
            Assert.NotNull(TestDatabases.Scalar(config, "SELECT ModifiedDate FROM KURS WHERE KURS_ID = 1") as DateTime?);

            // A second run on the same schema finds nothing to apply, so both versions equal
            // Latest.
            var again = SqlMigrationRunner.MigrateToLatest(config);

            Assert.Equal(Latest, again.OldVersion);
            Assert.Equal(Latest, again.TargetVersion);
        }

        [Fact]
        public void PrivoriaMigratesToLatestWithOracleSequences()
        {
            // A database name of its own keeps this schema apart from the other Privoria tests.
            var config = TestDatabases.CreatePrivoriaSchema("privoria_migrate");

            var info = SqlMigrationRunner.MigrateToLatest(config);

            Assert.Equal(0, info.OldVersion);
            Assert.Equal(Latest, info.TargetVersion);
            Assert.Equal(1L, TestDatabases.Scalar(config, "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = 'ITEM_ORDERS'"));
            // The first NEXTVAL of the sequence created by the migrations is 1.
            Assert.Equal(1L, Convert.ToInt64(TestDatabases.Scalar(config, "SELECT ITEM_ORDERS_ID_GEN.NEXTVAL FROM dual")));
            Assert.Equal(1L, TestDatabases.Scalar(config, "SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'WEB_WBLOGINS' AND column_name = 'item_komm_id'"));
        }

        [Fact]
        public void DowngradeRevertsTheNewerMigrations()
        {
            // The downgrade below has something to revert only because CreatePrivoria returns a
            // database that is already past version 107.
            var config = TestDatabases.CreatePrivoria("privoria_downgrade");
            // Yields 1 while the CouponRecipient column exists and 0 after the downgrade to 107
            // has removed it.
            const string couponRecipient = "SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'ITEM_ORDERDETAILS' AND column_name = 'CouponRecipient'";

            SqlMigrationRunner.DowngradeTo(config, 107);

            Assert.Equal(107L, Convert.ToInt64(TestDatabases.Scalar(config, "SELECT MAX(Version) FROM VersionInfo")));
            Assert.Equal(0L, TestDatabases.Scalar(config, couponRecipient));

            var info = SqlMigrationRunner.MigrateToLatest(config);

            // The upgrade starts from the stamped version 107 rather than 0, and it adds the
            // column back.
            Assert.Equal(107, info.OldVersion);
            Assert.Equal(Latest, info.TargetVersion);
            Assert.Equal(1L, TestDatabases.Scalar(config, couponRecipient));
        }

        [Fact]
        public void AnUnreachableDatabaseIsASetupFailure()
        {
            // Nothing is expected to listen on loopback port 1, and the 5 second Connection
            // Timeout bounds the wait.
            var config = new TargetSystemConfig
            {
                ConnectionString = "Server=127.0.0.1;Port=1;User ID=root;Password=;Database=dbo;Connection Timeout=5",
                TargetType = TargetSystemEnum.LISSY,
                DbType = DbTypeEnum.MSSQL,
            };

            Assert.Throws<SqlSetupMigrationException>(() => SqlMigrationRunner.MigrateToLatest(config));
        }
    }
}
