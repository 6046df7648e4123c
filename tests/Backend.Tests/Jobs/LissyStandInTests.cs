using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>LISSY jobs on a running service whose given T-SQL the stand-in database runs only rewritten (#t1 by SELECT INTO, batches without ';').</summary>
    [Collection(ServiceHostTests.Collection)]
    public class LissyStandInTests : IClassFixture<LissyStandInTests.ReportHost>
    {
        private readonly ReportHost _host;

        public LissyStandInTests(ReportHost host)
        {
            _host = host;
        }

        /// <summary>LISSY with the report layouts (LLDir) and the document archive (LissyOleDirUnc) in a folder of their own.</summary>
        public sealed class ReportHost : BookingJobHost
        {
            public static readonly string LLDir = Path.Combine(Path.GetTempPath(), "LL-" + Guid.NewGuid().ToString("N"));

            public ReportHost() : base(TestDatabases.CreateLissy(), configure: s =>
            {
                s.UserAccountOptions = new UserAccountOptions { PromotionalUseStrategy = PromotionalUseStrategy.None };
                Directory.CreateDirectory(LLDir);
                File.WriteAllText(Path.Combine(LLDir, "kursliste.lst"), "Kursliste");
                s.NotificationOptions.LLDir = LLDir;
                s.NotificationOptions.LissyOleDirUnc = LLDir;
            }) { }
        }

        private List<string> Column(string sql)
        {
            using (var db = _host.Open())
                return db.Column<string>(sql);
        }

        /// <summary>Job 49 on LISSY: the test addresses (Muster...) go with their registrations, other addresses stay.</summary>
        [Fact]
        public void Job49_ResetTestdataRemovesTheTestAddresses()
        {
            using (var db = _host.Open())
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, NAME) values (4901, 4901, 'Mustermann'); insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, NAME) values (4902, 4902, 'Schmidt'); " +
                              "insert into ANMELDUNG (ANMELD_ID, TEILN_ID) values (4901, 4901); insert into ANMELDUNG (ANMELD_ID, TEILN_ID) values (4902, 4902)");

            _host.Call(new ResetTestdata());

            Assert.Equal(new[] { "Schmidt" }, Column("select NAME from ADRESSEN where ADRESSEN_ID in (4901, 4902)"));
            Assert.Equal(new[] { "4902" }, Column("select ANMELD_ID from ANMELDUNG where ANMELD_ID in (4901, 4902)"));
        }

        /// <summary>Job 13 on LISSY: a report released to lecturers gets the right of the lecturers' group, and not that of the branches.</summary>
        [Fact]
        public void Job13_ReportTemplateReleasedToLecturers()
        {
            using (var db = _host.Open())
                db.ExecuteSql("insert into REP (REP_ID, REP_FLABEL, REP_DATEI, REP_FORTYP, REP_SELECT, REP_WEBFREIGABE, REP_AKTIV, REP_NOTRANSLATOR) " +
                              "values (1301, 'Kursliste', 'kursliste', 'lst', 'select KURS.KNR from KURS @WHERE', 'J', 'J', 'J'); " +
                              "insert into BGRP (BGRP_ID, BGRP_BEZ) values (1301, 'dozenten'); insert into BGRP (BGRP_ID, BGRP_BEZ) values (1302, 'aussenstelle')");
            // The report as the administration's form sends it (LISSY lists no template for editing: its templates hold no role All).
            var template = new InternalReport
            {
                Id = "1301", Name = "Kursliste", Path = "kursliste.lst", SqlMain = "select KURS.KNR from KURS @WHERE",
                Roles = new List<UserAccountRole> { UserAccountRole.Lecturer },
            };

            _host.Call(new SetReportTemplate { Template = template });

            Assert.Equal(new[] { "1301 5" }, Column("select concat(REP_ID, ' ', RECHT_ID) from REP_RECHT where REP_ID = 1301"));
            Assert.Equal(new[] { "dozenten" }, Column("select b.BGRP_BEZ from BGRP_REP_RECHT r join BGRP b on b.BGRP_ID = r.BGRP_ID where r.REP_ID = 1301"));
        }
    }
}
