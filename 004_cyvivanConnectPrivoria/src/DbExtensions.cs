/*
 * Static extension methods that handle ID and number generation, change logging, appointment
 * entries, course workflow steps and test-data cleanup against either MSSQL or Oracle through an
 * OrmLite context. Every ID request passes through the private generic GetNextId, which picks one
 * of three strategies: an Oracle sequence, a native MSSQL sequence when State.IsPrivoriaV5() is
 * true and the model name is listed in s_sequenceNames, or else a locked generator table.
 * GetNextIdRange follows the same three branches for several IDs. AddTermin takes its ID from
 * GetNextId, and GetNextBelegNrRechnung logs its change through AddProtocol. The static logger and
 * the case-insensitive sequence-name set are the only shared state.
 */
using ServiceStack.Logging;
using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Datenbank Extensions
    /// </summary>
    public static class DbExtensions
    {
        #region constants 

        // Tsql to create temporary sequence numer
        private const string TsqlInsert = "INSERT INTO {0} with (TABLOCKX) (DUMMY_WERT) OUTPUT INSERTED.GEN_ID VALUES ({1})";

        // Tsql to delete sequence numer
        private const string TsqlDelete = "DELETE FROM {0} WHERE DUMMY_WERT = ({1})";

        // Tsql to create sequence number map to user account, e.g. kursnummer
        private const string MSSQL_SEQ_NEXTVAL = "SELECT NEXT VALUE FOR dbo.SEQ_{0}";

        // Oracle select nextval of sequence
        private const string ORACLE_SEQ_NEXTVAL = "SELECT SEQ_{0}.nextval FROM dual";

        #endregion

        #region public methods 

        /// <summary>
        /// Thin int wrapper around the generic GetNextId, so entity keys typed as int get the value
        /// without a cast.
        /// </summary>
        public static int GetNextId<T>(this IOrmLiteDbContext dbContext)
        {
            return dbContext.GetNextId<T, int>();
        }

        /// <summary>
        /// Same as GetNextId but reads the generated value as long, for tables whose key is wider
        /// than int.
        /// </summary>
        public static long GetNextLongId<T>(this IOrmLiteDbContext dbContext)
        {
            return dbContext.GetNextId<T, long>();
        }

        /// <summary>
        /// Generates and lock next id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        private static TId GetNextId<T, TId>(this IOrmLiteDbContext dbContext)
        {
            // get random number for lock identification
            int lockNr = RandomHelper.GetInt(1, 999999);

            // get name for sequence 
            string seqName = $"GEN_{ModelDefinition<T>.Definition.ModelName}";

            // Oracle is checked first and always wins, whatever the version state. The sequence
            // name gets a second prefix, so model TERMINE runs SELECT SEQ_GEN_TERMINE.nextval FROM
            // dual.
            if (dbContext.DbType.IsIn<DbTypeEnum>(DbTypeEnum.Oracle, DbTypeEnum.OracleManaged))
            {
                return dbContext.Connection.SqlScalar<TId>(ORACLE_SEQ_NEXTVAL.Fmt(seqName));
            }

            // The native MSSQL sequence is used only when both conditions hold. It is named from
            // the bare model name without the GEN_ prefix, so model RECHNUNGSNR reads NEXT VALUE
            // FOR dbo.SEQ_RECHNUNGSNR. The set lookup ignores case.
            if (dbContext.State.IsPrivoriaV5()
                && s_sequenceNames.Contains(ModelDefinition<T>.Definition.ModelName))
            {
                return dbContext.Connection.SqlScalar<TId>(MSSQL_SEQ_NEXTVAL.Fmt(ModelDefinition<T>.Definition.ModelName));
            }

            // Fallback for MSSQL: insert a dummy row tagged with the random lockNr into table
            // GEN_<model> and read back the GEN_ID the insert produced through OUTPUT. TABLOCKX
            // holds an exclusive table lock until the transaction ends, so concurrent callers
            // queue here one after another.
            using (var dbTrans = dbContext.BeginTransaction())
            {
                // get next id
                TId retVal = dbContext.Connection.SqlScalar<TId>(TsqlInsert.Fmt(seqName, lockNr));

                // delete temporary insert, remove lock
                dbContext.Connection.ExecuteNonQuery(TsqlDelete.Fmt(seqName, lockNr));

                // Committing keeps the delete of the tagged dummy row, so the generator table does
                // not fill up, and releases the exclusive lock that other ID requests are waiting
                // on.
                dbTrans.Commit();
                return retVal;
            }
        }


        /// <summary>
        /// Lazy iterator: nothing runs until enumerated, and a times value of zero or less yields
        /// an empty sequence.
        /// </summary>
        public static IEnumerable<string> Repeat(this string input, int times)
        {
            for (int i = 0; i < times; i++)
            {
                yield return input;
            }
        }


        /// <summary>
        /// Returns count new IDs in the order they were generated, using the same three strategy
        /// branches as GetNextId but one database call per ID. A count above 10 throws before any
        /// database work. A count of zero or less returns an empty list.
        /// </summary>
        public static List<int> GetNextIdRange<T>(this IOrmLiteDbContext dbContext, int count)
        {
            if (count > 10)
            {
                throw new ArgumentOutOfRangeException("count must be less than 10.");
            }

            // get random number for lock identification
            int lockNr = RandomHelper.GetInt(1000, 999999);

            // get name for sequence 
            string seqName = $"GEN_{ModelDefinition<T>.Definition.ModelName}";

            var retVal = new List<int>();

            // Oracle branch: one nextval round trip per ID, so count 3 gives three separate
            // SELECTs and three consecutive sequence values, unless other sessions draw values in
            // between.
            if (dbContext.DbType.IsIn<DbTypeEnum>(DbTypeEnum.Oracle, DbTypeEnum.OracleManaged))
            {
                for (int i = 0; i < count; i++)
                {
                    // get next id
                    retVal.Add(dbContext.Connection.SqlScalar<int>(ORACLE_SEQ_NEXTVAL.Fmt(seqName)));
                }
                return retVal;
            }

            // Native sequence branch, under the same condition as in GetNextId. Each loop pass
            // asks the sequence once more.
            if (dbContext.State.IsPrivoriaV5() && s_sequenceNames.Contains(ModelDefinition<T>.Definition.ModelName))
            {
                for (int i = 0; i < count; i++)
                {
                    // get next id
                    retVal.Add(dbContext.Connection.SqlScalar<int>(MSSQL_SEQ_NEXTVAL.Fmt(ModelDefinition<T>.Definition.ModelName)));
                }
                return retVal;
            }

            // Generator-table branch: every insert adds another dummy row tagged with the same
            // lockNr inside one transaction. The single delete afterwards then removes all of them
            // with one WHERE DUMMY_WERT match.
            using (var dbTrans = dbContext.BeginTransaction())
            {
                // get sql
                var tsqlInsert = TsqlInsert.Fmt(seqName, lockNr);

                for (int i = 0; i < count; i++)
                {
                    // get next id
                    retVal.Add(dbContext.Connection.SqlScalar<int>(tsqlInsert.Fmt(seqName, lockNr)));
                }

                // delete temporary insert, remove lock
                dbContext.Connection.ExecuteNonQuery(TsqlDelete.Fmt(seqName, lockNr));

            }
            // The list holds the IDs of whichever branch ran; an empty list is possible only when
            // count is zero or negative.
            return retVal;
        }

        /// <summary>
        /// Returns 0 without a database call when no record is given or its SPESEN field is zero or
        /// negative. Otherwise the amount comes from the database function dbo.doz_spesen for the
        /// lecturer and course pair.
        /// </summary>
        public static Double GetSpesen(this IOrmLiteDbContext dbContext, DOZ_KURS dk)
        {
            if (dk != null && dk.SPESEN > 0)
            {
                return dbContext.Connection.Single<Double>("select dbo.doz_spesen(@dozent, @kurs, 'W')", new { dozent = dk.DOZENT, kurs = dk.KURS });
            }
            return 0;
        }

        /// <summary>
        /// Protokolliert eine Änderungen in der Privoria-Datenbank.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="sid"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="note"></param>
        public static void AddProtocol(this IOrmLiteDbContext dbContext, string sid, string tableName, string columnName, string oldValue, string newValue, string note = "von cyvivan.Connect geändert", string topic = "")
        {
            // Builds one protocol row. Each text is cut to the column width (sid 10, table 20,
            // column 30, values 2000, topic 50), but note is stored uncut. SATZ is left null.
            var p = new PROTOKOLLSTAMM
            {
                Nr = sid.Truncate(10),
                SATZ = null,
                TABELLE = tableName.Truncate(20),
                FELD = columnName.Truncate(30),
                INHALTALT = oldValue.Truncate(2000),
                INHALTNEU = newValue.Truncate(2000),
                BESCHREIBUNG = topic.Truncate(50),
                BEMERKUNG = note
            };

            // Save writes the row through OrmLite at once, with no transaction of its own, so it
            // takes part in any transaction the caller has open.
            dbContext.Connection.Save(p);
        }
        /// <summary>
        /// Protokolliert eine Änderung in der Privoria-Datenbank.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="sid"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="note"></param>
        public static void AddProtocol(this IOrmLiteDbContext dbContext, int sid, string tableName, string columnName, string oldValue, string newValue, string note = "von cyvivan.Connect geändert", string topic = "")
        {
            // Numeric-key overload: converts the key to text and passes all arguments on
            // unchanged, so truncation and defaults are the same as for the string form.
            dbContext.AddProtocol(sid.ToString(), tableName, columnName, oldValue, newValue, note, topic);
        }

        /// <summary>
        /// Fügt einen Terminvorschlag in die Stammblattverwaltung ein. 
        /// Termine können auch mit einem Kunden verknüpft werden.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="terminTypeNr">String: "1".."10" Abteilungsfach
        /// Ist das Fach Kategorie-gesperrt und haben Sie als Benutzer kein Schreibrecht auf die Kategorie, denen das Fach
        /// zugeordnet ist, kann kein Termin in diesem Fach erstellt werden.</param>
        /// <param name="sidId"></param>
        /// <param name="sidType"></param>
        /// <param name="header"></param>
        /// <param name="message"></param>
        /// <param name="contactPerson"></param>
        /// <param name="staffer"></param>
        /// <param name="recipient"></param>
        /// <param name="who">optional</param>
        public static void AddTermin(this IOrmLiteDbContext dbContext, string sidId, string sidType, string header, string message, string contactPerson, string staffer, string recipient, string who = "", string terminTypeNr = "")
        {
            // Both values are read once, so DATUM, VORLAGE, BEARBDATUM and VORLUHR describe the
            // same moment even if the call crosses a second boundary.
            DateTime timeNow = DateTime.Now;
            DateTime dateToday = DateTime.Today;

            // The ID is drawn from GetNextId<TERMINE> before saving. With the generator-table
            // strategy that commits its own short transaction, so an ID can be used up even if the
            // Save below fails. Header is cut to 60 and message to 255 characters; the other texts
            // are stored as given.
            var tERMIN = new TERMINE
            {
                ID = dbContext.GetNextId<TERMINE>(),
                NR = sidId,         
                TYP = sidType,
                TEXT = header.Truncate(60),
                WER = who,
                ART = terminTypeNr, 
                INFO = message.Truncate(255),
                ADRESSE = recipient,
                Mitarbeiter = staffer,
                ansprechpartner = contactPerson,
                DATUM = dateToday,
                VORLAGE = dateToday,
                BEARBDATUM = dateToday,
                VORLUHR = new DateTime(1899, 12, 30, timeNow.Hour, timeNow.Minute, timeNow.Second),
                ansprechid = -1,
                ERLEDIGT = "F",
                PRIVAT = "F",
                todo = "F",
                frist = "F",
            };

            // VORLUHR above keeps only the current time of day on a fixed base date, with the date
            // part held separately in DATUM. All yes/no flags start as "F" and ansprechid as -1.
            dbContext.Connection.Save(tERMIN);
        }

        /// <summary>
        /// Counts registrations for a course through the database function angemeldet_anz. The
        /// dialect comes from the configuration's DbType, not from dbContext.DbType. MSSQL needs
        /// the dbo schema and an @ parameter, while Oracle needs a : parameter and FROM DUAL. Any
        /// other type throws NotSupportedException.
        /// </summary>
        public static int GetAnmeldungAnz(this IOrmLiteDbContext dbContext, IConfigurationManager configurationManager, string courseId)
        {
            switch (configurationManager.Settings.TargetSystemOptions.DbType)
            {
                case DbTypeEnum.MSSQL:
                    return dbContext.Connection.SqlScalar<int>("SELECT dbo.angemeldet_anz(@knr)", new { knr = courseId });
                case DbTypeEnum.Oracle:
                case DbTypeEnum.OracleManaged:
                    return dbContext.Connection.SqlScalar<int>("SELECT angemeldet_anz(:knr) FROM DUAL", new { knr = courseId });
                default:
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Same dialect switch as GetAnmeldungAnz but calls angemeldet_wart. The result is whatever
        /// that function returns for the course number.
        /// </summary>
        public static int GetAnmeldungWart(this IOrmLiteDbContext dbContext, IConfigurationManager configurationManager, string courseId)
        {
            switch (configurationManager.Settings.TargetSystemOptions.DbType)
            {
                case DbTypeEnum.MSSQL:
                    return dbContext.Connection.SqlScalar<int>("SELECT dbo.angemeldet_wart(@knr)", new { knr = courseId });
                case DbTypeEnum.Oracle:
                case DbTypeEnum.OracleManaged:
                    return dbContext.Connection.SqlScalar<int>("SELECT angemeldet_wart(:knr) FROM DUAL", new { knr = courseId });
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the next invoice number. Only Privoria V5 on MSSQL is handled; otherwise the
        /// error is logged and 0 is returned, so callers must treat 0 as "no number".
        /// </summary>
        public static int GetNextRechNr(this IOrmLiteDbContext dbContext)
        {
            // Only MSSQL with State.IsPrivoriaV5() true gets a number. Every other case logs an
            // error and returns 0, which is never a real result of the script below.
            if (dbContext.IsOracle() || !dbContext.State.IsPrivoriaV5())
            {
                s_log.Error("Rechnungsnummern Generierung ist derzeit nur für Privoria5 MSSQL möglich.");
                return 0;
            }

            // The script takes the next sequence value and steps it up until no Rechnung row has
            // that zahlnummer. It then restarts the sequence one above the result and mirrors that
            // into grundsys.rechnr. Example: the sequence yields 100 and numbers 100 and 101
            // exist, so the result is 102, the sequence restarts at 103 and rechnr becomes 103.
            string sql = @"
                DECLARE @ResultVar INT
                DECLARE @s NVARCHAR(30)

                SET @ResultVar = NEXT VALUE
                FOR dbo.SEQ_RECHNUNGSNR

                WHILE EXISTS (
		                SELECT id
		                FROM Rechnung
		                WHERE zahlnummer = @ResultVar
		                )
                BEGIN
	                SET @ResultVar = @ResultVar + 1
                END

                SET @s = CAST(@ResultVar + 1 AS VARCHAR(30))

                EXECUTE ('ALTER SEQUENCE dbo.SEQ_RECHNUNGSNR RESTART WITH ' + @s)

                UPDATE grundsys
                SET rechnr = @ResultVar + 1

                SELECT @ResultVar";

            // The whole script runs as one batch and the final SELECT @ResultVar is the scalar
            // read here.
            return dbContext.Connection.Scalar<Int32>(sql);
        }

        /// <summary>
        /// Returns the next voucher number for invoices. As with GetNextRechNr, 0 means the
        /// platform is not Privoria V5 on MSSQL.
        /// </summary>
        public static int GetNextBelegNrRechnung(this IOrmLiteDbContext dbContext, GlobalInfos globalInfos)
        {
            // Same platform gate as GetNextRechNr: only MSSQL with State.IsPrivoriaV5() true is
            // handled, and 0 is returned otherwise.
            if (dbContext.IsOracle() || !dbContext.State.IsPrivoriaV5())
            {
                s_log.Error("Rechnungsbeleg Generierung ist derzeit nur für Privoria5 MSSQL möglich.");
                return 0;
            }

            // Here collisions are checked against the full voucher text, prefix plus number plus
            // suffix. With prefix "R-", empty suffix and sequence value 100, it tests "R-100",
            // then "R-101" and so on. The sequence then restarts one above the free value.
            string sql = @"
                DECLARE @ResultVar INT
                DECLARE @s NVARCHAR(30)

                SET @ResultVar = NEXT VALUE
                FOR dbo.SEQ_BELEGNUMMER_RCHG

                WHILE EXISTS (
		                SELECT id
		                FROM Rechnung
		                WHERE belegnummer = (@prae + CAST(@ResultVar AS NVARCHAR(100)) + @suff)
		                )
                BEGIN
	                SET @ResultVar = @ResultVar + 1
                END

                SET @s = CAST(@ResultVar + 1 AS VARCHAR(30))

                EXECUTE ('ALTER SEQUENCE dbo.SEQ_BELEGNUMMER_RCHG RESTART WITH ' + @s)

                SELECT @ResultVar";

            // A null prefix or suffix is sent as an empty string so the concatenation in the
            // script gets no null parameter.
            int next = dbContext.Connection.Scalar<Int32>(sql, new
            {
                prae = globalInfos.GrundSys.BelegNrRchgPrae ?? string.Empty,
                suff = globalInfos.GrundSys.BelegNrRchgSuff ?? string.Empty
            });

            // Alten Wert auslesen (aus HLGrundsys)
            string oldValue = dbContext.Connection.Scalar<string>("select wert from hlgrundsys where feld='BelegNrRchgNr'");

            // Protokollieren
            dbContext.AddProtocol("0", "grundsys", "BelegNrRchgNr", oldValue, $"{next + 1}", "", "BelegNrRchgNr");

            // Ändern in HLGrundsys-Tabelle
            dbContext.Connection.ExecuteScript($"UPDATE HLGrundsys SET wert = '{next + 1}' WHERE feld = 'BelegNrRchgNr'");

            // Before returning, the old HLGrundsys value BelegNrRchgNr is read, the change to next
            // + 1 is logged through AddProtocol with key "0", and HLGrundsys is set to next + 1.
            // So with result 102 the stored value becomes 103, matching the sequence restart.
            return next;
        }

        /// <summary>
        /// Liest einen Schritt im Workflow aus
        /// </summary>
        public static Kurs_Planung GetWorflowStep(this IOrmLiteDbContext db, string courseNumber, string shortCode)
        {
            // Workflow steps are defined in Hlkurs_Planung. Only rows with Typ "K" are searched,
            // and an unknown short code gives null instead of an exception.
            var hlPlanung = db.Connection.Single<Hlkurs_Planung>(h => h.Kuerzel == shortCode && h.Typ == "K");
            if (hlPlanung == null)
            {
                return null;
            }
            // Returns the course-specific step row, or null when the course has no entry for this
            // step yet.
            return db.Connection.Single<Kurs_Planung>(kp => kp.Knr == courseNumber && kp.Hlid == hlPlanung.Id);
        }

        /// <summary>
        /// Bestätigt und setzt Schritte im Workflow.
        /// </summary>
        public static void ChangeWorkflowStep(this IOrmLiteDbContext db, string courseNumber, string shortCode, bool confirm, string note = null)
        {
            // Unlike GetWorflowStep, an unknown short code is an error here because no step row
            // could be linked.
            var hlPlanung = db.Connection.Single<Hlkurs_Planung>(h => h.Kuerzel == shortCode && h.Typ == "K");
            if (hlPlanung == null)
            {
                throw new Exception("Cannot confirm/reset workflowstep for shortCode " + shortCode + ". Shortcode not found.");
            }
            // A missing course step is not an error. A new unsaved row linked to the step
            // definition is built, and the Save at the end inserts it.
            var planung = db.Connection.Single<Kurs_Planung>(kp => kp.Knr == courseNumber && kp.Hlid == hlPlanung.Id);
            if (planung == null)
            {
                planung = new Kurs_Planung()
                {
                    Hlid = hlPlanung.Id,
                    Knr = courseNumber,
                };
            }
            // The note is always overwritten, so calling without a note clears any earlier note on
            // the row.
            planung.Bemerkung = note;
            // Confirming an already confirmed step keeps its original date. Resetting stores
            // MINDATE rather than null, so HasRealValue must treat MINDATE as empty.
            if (confirm && !planung.Eintragam.HasRealValue())
            {
                // Confirming a step that already has a real date leaves the date untouched, and
                // only the note changes.
                planung.Eintragam = DateTime.Now;
                planung.Eintragvon = "";
            }
            else if (!confirm && planung.Eintragam.HasRealValue())
            {
                // Resetting a step that was never confirmed changes nothing but the note.
                planung.Eintragam = Constants.MINDATE;
                planung.Eintragvon = null;
            }

            // Save inserts the row when it was newly built above and otherwise updates it.
            db.Connection.Save(planung);
        }

        /// <summary>
        /// Liest das Kürzel des Projektmanagers per Kurs aus.
        /// </summary>
        public static string GetHPM(this IOrmLiteDbContext db, string courseNumber)
        {
            // Looks the course up by its primary key. An unknown course number gives null instead
            // of throwing.
            var kurs = db.Connection.SingleById<KURSE>(courseNumber);
            if (kurs == null)
            {
                return null;
            }
            return kurs.HPM;
        }

        /// <summary>
        /// Liest die Mail-Adresse des Projektmanagers aus.
        /// </summary>
        public static string GetHPMMail(this IOrmLiteDbContext db, string hpm)
        {
            // Finds the user whose KENNUNG equals the given short code and returns its EMAIL. When
            // no user matches, null is returned.
            var emp = db.Connection.Single<BENUTZER>(b => b.KENNUNG == hpm);
            if (emp == null)
            {
                return null;
            }
            return emp.EMAIL;
        }

        #endregion // public methods 

        #region Reset Testdata 

        /// <summary>
        /// Löscht die Datengeneriert aus dem generate Command 
        /// </summary>
        /// <param name="dbContext"></param>
        public static void ResetMssqlDb(this IOrmLiteDbContext dbContext)
        {
            // The participant and lecturer IDs are first copied into temp tables #t1 and #t2. This
            // lets later statements still find them after the parent rows are deleted, for example
            // the lecturer's KOMMUNIKATION rows after DOZENTEN is cleared. epayment rows go before
            // BELEGUNG because their IDs are selected through BELEGUNG.
            var sql = @"
                    select NR into #t1 from TEILNEHM where NAME like 'Mustermann%'
                    
                    delete from rechnung where zpf in (select nr from #t1)
                    delete from WEB_USERS where tnr in (select nr from #t1)
                    delete from WEB_WBLOGINS where tnr in (select nr from #t1)
                    delete from KOMMUNIKATION where nr in (select nr from #t1) and typ='T'
                    delete from STAMMBV where nr in (select nr from #t1) and typ='T'
                    delete from BEZIEHUNG where nr2 in (select nr from #t1)
                    delete from BEZIEHUNG where nr1 in (select nr from #t1)
                    delete from ADR_PERS where adrnr in (select nr from #t1)
                    delete from epayment where id in (select epayment_id from BELEGUNG where tnr in (select nr from #t1))
                    delete from BELEGUNG where tnr in (select nr from #t1)
                    delete from ZAHLUNG where tnr in (select nr from #t1)
                    delete from TEILNEHM where nr in (select nr from #t1)
                
                
                
                    select NR into #t2 from DOZENTEN where NAME like 'Mustermann%'
                    
                    delete from item_logins_internal where lecturer_id in (select nr from #t2)
                    delete from DOZENTEN where nr in (select nr from #t2)
                    delete from KOMMUNIKATION where nr in (select nr from #t2) and typ='D'
                    delete from STAMMBV where nr in (select nr from #t2) and typ='D'
                    delete from BEZIEHUNG where nr1 in (select nr from #t2)
                    delete from BEZIEHUNG where nr2 in (select nr from #t2)


                    delete from kinder where name like 'Mustermann%'
                    delete from kurse_aa where nr in (select nr from kurse where TITEL like 'Testkurs%')
                    delete from kurstage where knr in (select nr from kurse where TITEL like 'Testkurs%')
                    delete from kurse where TITEL like 'Testkurs%'

                ";
            // The temp-table drops are appended to the same batch, so the tables are removed on
            // the same connection that created them.
            var sb = new System.Text.StringBuilder(sql);
            sb.AppendLine("drop table #t1");
            sb.AppendLine("drop table #t2");

            // The cleanup runs as a single batch in one round trip.
            dbContext.Connection.ExecuteSql(sb.ToString());

        }

        /// <summary>
        /// Löscht die vom generate Command erstellten Datensätze aus der Oracle-Datenbank.
        /// </summary>
        /// <param name="dbContext"></param>
        public static void ResetOracleDb(this IOrmLiteDbContext dbContext)
        {
            // Each delete is a separate statement that selects the matching participants again
            // from teilnehm. For that reason the child tables are cleared first and TEILNEHM last,
            // and epayment before BELEGUNG.
            dbContext.Connection.ExecuteSql("delete from WEB_USERS where tnr in (select nr from teilnehm where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from WEB_WBLOGINS where tnr in (select nr from teilnehm where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from KOMMUNIKATION where nr in (select nr from teilnehm where NAME like 'Musterman%') and typ='T'");
            dbContext.Connection.ExecuteSql("delete from STAMMBV where nr in (select nr from teilnehm where NAME like 'Musterman%') and typ='T'");
            dbContext.Connection.ExecuteSql("delete from BEZIEHUNG where nr2 in (select nr from teilnehm where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from BEZIEHUNG where nr1 in (select nr from teilnehm where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from ADR_PERS where adrnr in (select nr from teilnehm where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from epayment where id in (select epayment_id from BELEGUNG where tnr in (select nr from teilnehm where NAME like 'Musterman%'))");
            dbContext.Connection.ExecuteSql("delete from BELEGUNG where tnr in (select nr from teilnehm where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from ZAHLUNG where tnr in (select nr from teilnehm where NAME like 'Musterman%')");
            // The participant rows are removed only after every statement above that selects from
            // teilnehm has run.
            dbContext.Connection.ExecuteSql("delete from TEILNEHM where nr in (select nr from teilnehm where NAME like 'Musterman%')");

            // Lecturer cleanup follows the same order: the dependent tables first, and DOZENTEN
            // last because each statement reselects from it.
            dbContext.Connection.ExecuteSql("delete from ITEM_LOGINS_INTERNAL where lecturer_id in (select nr from DOZENTEN where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from KOMMUNIKATION where nr in (select nr from DOZENTEN where NAME like 'Musterman%') and typ='D'");
            dbContext.Connection.ExecuteSql("delete from STAMMBV where nr in (select nr from DOZENTEN where NAME like 'Musterman%') and typ='D'");
            dbContext.Connection.ExecuteSql("delete from BEZIEHUNG where nr2 in (select nr from DOZENTEN where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from BEZIEHUNG where nr1 in (select nr from DOZENTEN where NAME like 'Musterman%')");
            dbContext.Connection.ExecuteSql("delete from DOZENTEN where nr in (select nr from DOZENTEN where NAME like 'Musterman%')");

            // Child rows are matched directly by their own name column, with no link to the
            // deleted participants.
            dbContext.Connection.ExecuteSql("delete from kinder where name like 'Mustermann%'");

            // Course dependants go before the courses themselves, because both subqueries select
            // course numbers from kurse by title.
            dbContext.Connection.ExecuteSql("delete from kurse_aa where nr in (select nr from kurse where TITEL like 'Testkurs%')");
            dbContext.Connection.ExecuteSql("delete from kurstage where knr in (select nr from kurse where TITEL like 'Testkurs%')");
            dbContext.Connection.ExecuteSql("delete from kurse where TITEL like 'Testkurs%'");
        }

        #endregion // Reset Testdata 


        #region members 

        // logger 
        private static readonly ILog s_log = LogManager.GetLogger(type: typeof(DbExtensions));

        // is not a sequencename,e.g. "RechNr" : the invoicenumber must increament by +2 on saving. 
        private static readonly HashSet<string> s_sequenceNames = new HashSet<string>(comparer: System.StringComparer.OrdinalIgnoreCase)
        {
                "GUTHNR", 
                "HONNR", 
                "KASSE_2",
                "KASSENZ", 
                "KASSZHON",
                "MAHNUNGSNR",
                "OFFERTENNR",
                "QUITTUNGNR",
                "RECHNUNGSNR", 
                "SPENDENID",
                "TNAUSZAHLNR", 
                "TNEINZAHLNR",
                "VERTRAGSNR", 
                "ZAHLNR",
                "ANGEBOTSNR",
                "BELEGNUMMER_GS",
                "BELEGNUMMER_RCHG",
                "BERICHTSBOGENNR",
                "EXPVARS",
                "FKC",
        };

        #endregion // members 
    }
}
