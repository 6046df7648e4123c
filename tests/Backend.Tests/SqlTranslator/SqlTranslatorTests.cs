/*
 * Checks that the translator rewrites SqlBase statements into SQL Server and Oracle SQL. The cases
 * cover joins, date arithmetic, functions, literals, aliases and parse errors. The one-argument
 * TranslateSql yields SQL Server output, and the three-argument form names the source and target
 * brands explicitly. Two tests change the static Settings (DbStructure and OnParseError) and set
 * them back in finally blocks.
 */
using System;
using weltanex.Common;
using weltanex.SqlTranslator;
using Xunit;
using Translator = weltanex.SqlTranslator.SqlTranslator;

namespace Backend.Tests.SqlTranslator
{
    public class SqlTranslatorTests
    {
        /// <summary>
        /// Each row gives the SqlBase input, the expected SQL Server output and the expected Oracle
        /// output. The schema sysadm becomes dbo or is dropped, and columns get brackets only on
        /// SQL Server. An empty string literal becomes NULL there, and a :name bind variable
        /// becomes a quoted literal in both outputs.
        /// </summary>
        [Theory]
        // (+) marks the optional side; the joins move from WHERE to FROM, the interval becomes DATEADD or day arithmetic
        [InlineData(
            "SELECT k.nr, t.name FROM sysadm.kurs k, sysadm.teilnehmer t, sysadm.ort o WHERE k.nr = t.kurs_nr AND k.ort_id = o.id(+) AND k.beginn >= SYSDATE + 7 DAYS ORDER BY k.nr DESC, 2",
            "SELECT k.[nr], t.[name] FROM dbo.teilnehmer t INNER JOIN dbo.kurs k ON k.[nr] = t.[kurs_nr] LEFT OUTER JOIN dbo.ort o ON k.[ort_id] = o.[id] WHERE k.[beginn] >= DATEADD(dd, + 7, CURRENT_TIMESTAMP) ORDER BY k.[nr] DESC, 2",
            "SELECT k.nr, t.name FROM teilnehmer t INNER JOIN kurs k ON k.nr = t.kurs_nr LEFT OUTER JOIN ort o ON k.ort_id = o.id WHERE k.beginn >= TRUNC(SYSDATE) + 7 ORDER BY k.nr DESC, 2")]
        [InlineData(
            "INSERT INTO sysadm.kurs (nr, titel, bemerkung) VALUES (:nr, 'Yoga', '')",
            "INSERT INTO dbo.kurs ([nr], [titel], [bemerkung]) VALUES (':nr', 'Yoga', NULL)",
            "INSERT INTO kurs (nr, titel, bemerkung) VALUES (':nr', 'Yoga', '')")]
        [InlineData(
            "UPDATE sysadm.kurs SET geaendert = @NOW, titel = @UPPER(titel) WHERE beginn < SYSDATE - 30 DAYS",
            "UPDATE dbo.kurs SET [geaendert] = GETDATE(), [titel] = UPPER([titel]) WHERE [beginn] < DATEADD(dd, - 30, CURRENT_TIMESTAMP)",
            "UPDATE kurs SET geaendert = SYSDATE, titel = UPPER(titel) WHERE beginn < TRUNC(SYSDATE) - 30")]
        // SQL Server's DELETE names the table instead of its alias
        [InlineData(
            "DELETE FROM sysadm.buchung b WHERE b.kurs_nr = 7 AND b.status IS NULL",
            "DELETE FROM dbo.buchung WHERE dbo.buchung.[kurs_nr] = 7 AND dbo.buchung.[status] IS NULL",
            "DELETE FROM buchung b WHERE b.kurs_nr = 7 AND b.status IS NULL")]
        [InlineData(
            "SELECT @NULLVALUE(k.preis, 0), @UPPER(a.name) || ' ' || a.vorname, @MID(a.plz, 0, 2) FROM sysadm.kurs k, sysadm.adressen a WHERE @LENGTH(a.plz) = 5 AND a.name LIKE 'M%'",
            "SELECT CASE WHEN k.[preis] IS NULL THEN 0 ELSE k.[preis] END, UPPER(a.[name]) + ' ' + CONVERT(nvarchar(MAX),a.[vorname]), SUBSTRING(a.[plz], 0 + 1, 2) FROM dbo.kurs k, dbo.adressen a WHERE LEN(a.[plz]) = 5 AND a.[name] LIKE 'M%' ESCAPE '\\'",
            "SELECT NVL(k.preis, 0), UPPER(a.name) || ' ' || a.vorname, SUBSTR(a.plz, 0 + 1, 2) FROM kurs k, adressen a WHERE LENGTH(a.plz) = 5 AND a.name LIKE 'M%'")]
        [InlineData(
            "SELECT @DECODE(k.status, 1, 'offen', 'voll') FROM kurs k",
            "SELECT CASE k.[status] WHEN 1 THEN 'offen' ELSE 'voll' END FROM kurs k",
            "SELECT DECODE(k.status, 1, 'offen', 'voll') FROM kurs k")]
        // Oracle has no dbo functions: CURRENT DATE is today's midnight, CURRENT TIME the moment
        [InlineData(
            "SELECT k.nr FROM sysadm.kurs k WHERE k.beginn >= CURRENT DATE AND k.ende > CURRENT TIME",
            "SELECT k.[nr] FROM dbo.kurs k WHERE k.[beginn] >= dbo.CURRENTDATE() AND k.[ende] > dbo.CURRENTTIME()",
            "SELECT k.nr FROM kurs k WHERE k.beginn >= TRUNC(SYSDATE) AND k.ende > SYSDATE")]
        // a single column whose name holds MAX is no aggregate: the ORDER BY stays
        [InlineData(
            "SELECT k.MAXTN FROM sysadm.kurs k ORDER BY k.MAXTN",
            "SELECT k.[MAXTN] FROM dbo.kurs k ORDER BY k.[MAXTN]",
            "SELECT k.MAXTN FROM kurs k ORDER BY k.MAXTN")]
        public void SqlBaseStatementsBecomeSqlServerAndOracleSql(string sql, string sqlServer, string oracle)
        {
            Assert.Equal(sqlServer, new Translator().TranslateSql(sql));
            Assert.Equal(oracle, new Translator().TranslateSql(DatabaseBrand.SqlBase, DatabaseBrand.Oracle, sql));
        }

        [Fact]
        public void DateLiteralForADatetimeColumnBecomesIso()
        {
            // The structure lists KURS.BEGINN in upper case, while the statements use lower case,
            // so the lookup matches regardless of case.
            Settings.DbStructure = new DbStructure();
            Settings.DbStructure.Add("KURS", "BEGINN", "datetime");
            try
            {
                // A date with no time becomes an ISO literal at midnight.
                Assert.Equal("UPDATE dbo.kurs SET [beginn] = '2020-12-24T00:00:00.000' WHERE [nr] = 7",
                    new Translator().TranslateSql("UPDATE sysadm.kurs SET beginn = '24-DEC-2020' WHERE nr = 7"));

                // 12 PM is noon and 12 AM midnight
                Assert.Equal("UPDATE dbo.kurs SET [beginn] = '2020-12-24T12:30:00.000' WHERE [nr] = 7",
                    new Translator().TranslateSql("UPDATE sysadm.kurs SET beginn = '24-DEC-2020 12:30 PM' WHERE nr = 7"));
                Assert.Equal("UPDATE dbo.kurs SET [beginn] = '2020-12-24T00:30:00.000' WHERE [nr] = 7",
                    new Translator().TranslateSql("UPDATE sysadm.kurs SET beginn = '24-DEC-2020 12:30 AM' WHERE nr = 7"));

                // a column of another table, or one the structure does not list, keeps its literal
                Assert.Equal("UPDATE dbo.termin SET [beginn] = '24-DEC-2020' WHERE [nr] = 7",
                    new Translator().TranslateSql("UPDATE sysadm.termin SET beginn = '24-DEC-2020' WHERE nr = 7"));
                Assert.Equal("UPDATE dbo.kurs SET [ende] = '24-DEC-2020' WHERE [nr] = 7",
                    new Translator().TranslateSql("UPDATE sysadm.kurs SET ende = '24-DEC-2020' WHERE nr = 7"));
            }
            finally
            {
                // Cleared so the assertions below, and other tests, translate without a structure.
                Settings.DbStructure = null;
            }

            // without a known structure the literals stay
            Assert.Equal("UPDATE dbo.kurs SET [beginn] = '24-DEC-2020' WHERE [nr] = 7",
                new Translator().TranslateSql("UPDATE sysadm.kurs SET beginn = '24-DEC-2020' WHERE nr = 7"));
            Assert.Equal("INSERT INTO dbo.kurs ([nr], [beginn]) VALUES (1, '24-DEC-2020')",
                new Translator().TranslateSql("INSERT INTO sysadm.kurs (nr, beginn) VALUES (1, '24-DEC-2020')"));
        }

        [Fact]
        public void OneTranslatorKeepsEachAliasToOneTable()
        {
            // The instance is reused, so the alias b from the first statement is already known
            // when the second one is translated.
            var translator = new Translator();
            translator.TranslateSql("DELETE FROM sysadm.buchung b WHERE b.nr = 1");

            Assert.Equal("DELETE FROM dbo.buchung WHERE dbo.buchung.[nr] = 2",
                translator.TranslateSql("DELETE FROM sysadm.buchung b WHERE b.nr = 2"));
        }

        [Fact]
        public void SkipMarkerPassesTheStatementOnUntranslated()
        {
            // With the marker, the output equals the input without the marker, including the
            // untranslated @NOW.
            Assert.Equal("SELECT a.nr FROM sysadm.kurs a WHERE a.x = @NOW",
                new Translator().TranslateSql("SELECT a.nr FROM sysadm.kurs a/*--SKIP_TRANSLATION--*/ WHERE a.x = @NOW"));
        }

        /// <summary>
        /// Any brand pair that has no rewrite still goes through the parser and printer: the line
        /// break becomes a space and "=-1" becomes "= - 1".
        /// </summary>
        [Fact]
        public void OnlySqlBaseAndTheBrandsBelowItAreSources()
        {
            Assert.Throws<NotSupportedException>(() => new Translator().TranslateSql(DatabaseBrand.SqlServer, DatabaseBrand.Oracle, "SELECT a FROM t"));

            // the LISSY adapter's pair has no rewrite: the statement is parsed and printed back
            Assert.Equal("SELECT k.nr FROM kurs k WHERE k.x = - 1",
                new Translator().TranslateSql(DatabaseBrand.MSSQL, DatabaseBrand.MySQL, "SELECT k.nr\r\nFROM kurs k WHERE k.x=-1"));
        }

        [Fact]
        public void StatementsThatDoNotParseFollowTheParseErrorSetting()
        {
            // Has no column list, so it does not parse.
            const string broken = "SELECT FROM kurs";
            // the parser drops comments, so the statement does not print back as it came
            const string commented = "SELECT a.nr /* Nummer */ FROM sysadm.kurs a";
            try
            {
                // With ReturnInputSql both statements come back unchanged, the commented one
                // included.
                Settings.OnParseError = ParseErrorAction.ReturnInputSql;
                Assert.Equal(broken, new Translator().TranslateSql(broken));
                Assert.Equal(commented, new Translator().TranslateSql(commented));

                // With ThrowException the two statements fail with different exception types, and
                // Assert.Throws checks each exact type.
                Settings.OnParseError = ParseErrorAction.ThrowException;
                Assert.Throws<FormatException>(() => new Translator().TranslateSql(broken));
                Assert.StartsWith("Parse error", Assert.Throws<Exception>(() => new Translator().TranslateSql(commented)).Message);

                // With None the commented statement is translated, and its comment is dropped.
                Settings.OnParseError = ParseErrorAction.None;
                Assert.Equal("SELECT a.[nr] FROM dbo.kurs a", new Translator().TranslateSql(commented));
            }
            finally
            {
                // Put back to the setting the other tests run with.
                Settings.OnParseError = ParseErrorAction.ReturnInputSql;
            }
        }
    }
}
