/*
 * Builds and recalculates lecturer fees for a course. Planned fees are KOSTEN2KURS rows joined to
 * non-neutral KOSTEN, and actual fees are KOSTEN2ANMELD rows tied to the course through
 * DOZENT2KURS. CreateLecturerFees copies planned fees into actual ones. UpdateCalculationBasis
 * takes the bases from ComputeCalculationBasis and writes them to the planned fees and GEP_HON. It
 * then reprices open actual fees and rewrites each assignment's SOLL and REST.
 */
using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public class LecturerFeesManager
    {
        /// <summary>
        /// Only ComputeCalculationBasis uses this. If it is null when that method meets a non-empty
        /// KBAS_SELECT, the call throws NullReferenceException.
        /// </summary>
        public ISqlTranslator SqlTranslator { get; set; }

        public IList<KOSTEN2ANMELD> CreateLecturerFees(IOrmLiteDbContext db, DOZENT2KURS d2k, bool save = false)
        {
            // No discount group is passed. ToList forces the lazy Select to run here, so when save
            // is set, the inserts and SOLL updates happen during this call.
            return db.Connection.Select<Kosten2KursKostenJoin>(db.Connection.From<KOSTEN2KURS>()
                    .Join<KOSTEN>((k2k, k) => k2k.KOSTEN_ID == k.Id && k2k.KURS_ID == d2k.KURS_ID && k.KOSTEN_NEUTRAL == "N"))
                .Select(geb => AddLecturerFee(db, d2k, null, geb, save))
                .ToList();
        }

        private KOSTEN2ANMELD AddLecturerFee(IOrmLiteDbContext db, DOZENT2KURS d2k, ERMGRUPPEN discountInfos, Kosten2KursKostenJoin feeTemplate, bool saveToDb = true)
        {
            // A null KOSTEN_ID in the template becomes 0, and STATUS starts as Zugeordnet.
            var k2a = new KOSTEN2ANMELD
            {
                Id = db.GetNextId(),
                DOZENT2KURS_ID = d2k.Id,
                FIRMA_ID = d2k.FIRMA_ID,
                KONTO_ID = d2k.KONTO_ID,
                ZAHLFORM = d2k.ZAHLFORM,
                KREDITOR = d2k.KREDITOR,
                VERTRAG = d2k.VERTRAG,
                VERTRAG_ID = d2k.VERTRAG_ID,
                ROWID = Guid.NewGuid(),
                STATUS = "Zugeordnet",
                AUTO = feeTemplate.AUTO,
                DATUM = feeTemplate.DATUM,
                KBAS = feeTemplate.KBAS,
                KOSTEN_ID = feeTemplate.KOSTEN_ID ?? 0,
                INFO = feeTemplate.INFO,
                MWST = feeTemplate.MWST,
                PREIS = feeTemplate.PREIS,
                TYP = feeTemplate.TYP,
                ZAHLUNGSPLAN = feeTemplate.ZAHLUNGSPLAN,
                SK = feeTemplate.SK,
                KT = feeTemplate.KT,
                KST = feeTemplate.KST
            };

            // The discount applies only when the cost is not KOSTEN_IMMER and the rate is
            // positive. For example, SATZ 20 and PREIS 50 give (100 - 20) / 100 * 50 = 40.
            if (feeTemplate.KOSTEN_IMMER.ToBoolean() == false && discountInfos != null && discountInfos.SATZ != null && discountInfos.SATZ > 0)
            {
                k2a.PREIS = (100 - discountInfos.SATZ) / 100 * k2a.PREIS;
                k2a.ZUGRUPPE = discountInfos.BEZ;
                k2a.ZUSATZ = discountInfos.SATZ;
            }

            if (saveToDb)
            {
                db.Connection.Insert(k2a);
                // SOLL grows by PREIS times KBAS, counted as 0 when either is null, and REST is
                // then rederived from the new SOLL.
                d2k.SOLL = d2k.SOLL.GetValueOrDefault() + (k2a.PREIS * k2a.KBAS).GetValueOrDefault();
                d2k.REST = d2k.SOLL - d2k.IST;
                db.Connection.Update(d2k);
            }
            return k2a;
        }

        public List<Kosten2KursKostenJoin> GetPlannedLecturerFees(IOrmLiteDbContext db, int kurs_id,
                                                string additionalWhereContraints = null, params object[] whereParams)
        {
            var query = db.Connection.From<KOSTEN2KURS>()
                .Join<KOSTEN>((k2k, k) => k2k.KOSTEN_ID == k.Id && k2k.KURS_ID == kurs_id && k2k.STATUS == "Zugeordnet"
                                        && k.KOSTEN_NEUTRAL == "N");
            if (!string.IsNullOrWhiteSpace(additionalWhereContraints))
            {
                // The caller's raw SQL fragment is added with whereParams; UpdateCalculationBasis
                // passes it with table-qualified column names.
                query.UnsafeWhere(additionalWhereContraints, whereParams);
            }
            return db.Connection.Select<Kosten2KursKostenJoin>(query);
        }

        public class Kosten2AnmeldDetails
        {
            public KOSTEN2ANMELD Kosten2Anmeld { get; }
            public KOSTEN Kosten { get; }

            public Kosten2AnmeldDetails(KOSTEN2ANMELD k2a, KOSTEN k)
            {
                Kosten2Anmeld = k2a;
                Kosten = k;
            }
        }

        public List<Kosten2AnmeldDetails> GetActualLecturerFees(IOrmLiteDbContext db, int courseId)
        {
            var query = db.Connection.From<KOSTEN2ANMELD>()
                .Join<DOZENT2KURS>((k2a, d2k) => k2a.DOZENT2KURS_ID == d2k.Id && d2k.KURS_ID == courseId)
                .OrderBy(x => x.DOZENT2KURS_ID);
            var k2a = db.Connection.Select(query);

            // One query loads the distinct positive KOSTEN_IDs. Fees with a KOSTEN_ID of 0 or
            // less, or with no matching row, get a null Kosten.
            var kostenDic = db.Connection.SelectByIds<KOSTEN>(k2a.Select(x => x.KOSTEN_ID)
                                                                 .Where(x => x > 0)
                                                                 .Distinct()
                                                                 .ToArray())
                .ToSafeDictionary(x => x.Id);
            return k2a.Select(k =>
                            {
                                if (!kostenDic.TryGetValue(k.KOSTEN_ID, out var k7)) return new Kosten2AnmeldDetails(k, null);
                                return new Kosten2AnmeldDetails(k, k7);
                            })
                      .ToList();
        }

        public void UpdateCalculationBasis(IOrmLiteDbContext db, int courseId,
                                           bool onlyCourse = false)
        {
            // Only fees whose AUTO is not 'N' (a null AUTO passes) and whose cost type has a
            // KBAS_ID are selected. If there are none, nothing is written.
            var kosten2KursKostenJoins = GetPlannedLecturerFees(db, courseId,
                $"isnull([{nameof(KOSTEN2KURS)}].[{nameof(KOSTEN2KURS.AUTO)}],' ') != 'N' and [{nameof(KOSTEN)}].[{nameof(KOSTEN.KBAS_ID)}]>0");
            if (kosten2KursKostenJoins.IsNullOrEmpty()) return;

            var kbas = ComputeCalculationBasis(db, courseId);
            foreach (var k2k in kosten2KursKostenJoins)
            {
                // Rows that ToBoolean reports as false keep their current basis.
                if (k2k.AUTO.ToBoolean() == false) continue;
                // Cost types without a computed basis stay unchanged. The update sets KBAS on
                // every KOSTEN2KURS row of this course and cost type.
                if (kbas.TryGetValue(k2k.KOSTEN_ID ?? 0, out var kbasVal))
                {
                    db.Connection.ExecuteNonQuery("update KOSTEN2KURS set KBAS = @kbas where KURS_ID=@kursId and KOSTEN_ID=@kostenId", new { kursId = courseId, kostenId = k2k.KOSTEN_ID ?? 0, kbas = kbasVal });
                }
            }
            // GEP_HON sums PREIS times KBAS over all planned fees of the course, not only the
            // recalculated ones.
            db.Connection.ExecuteNonQuery("update KURS set GEP_HON = (select sum(PREIS * KBAS) from KOSTEN2KURS k2k where k2k.KURS_ID = @kursId) where KURS_ID = @kursId", new { kursId = courseId });
            // With onlyCourse set, the actual lecturer fees and their SOLL and REST stay as they
            // were.
            if (onlyCourse) return;

            // recalc Dozentabrechnungen
            var k2as = GetActualLecturerFees(db, courseId);
            var groupedDaks = k2as.GroupBy(x => x.Kosten2Anmeld.DOZENT2KURS_ID);
            foreach (var group in groupedDaks)
            {
                // SOLL starts as the total of all the assignment's fees and moves only by each
                // repriced fee's difference. For example, fees of 2 × 50 and 1 × 30 give 130; if
                // the first gets basis 3, SOLL becomes 130 - 100 + 150 = 180.
                var soll = group.Sum(x => x.Kosten2Anmeld.ComputeTotal());
                var d2kId = group.Key;
                foreach (var k2aDet in group.Where(x => x.Kosten2Anmeld.AUTO != "N" && x.Kosten != null && x.Kosten.KBAS_ID > 0))
                {
                    // A cost type missing from the bases gets basis 1.
                    if (!kbas.TryGetValue(k2aDet.Kosten.Id, out var kosten2Anmeld)) kosten2Anmeld = 1;
                    // Cancelled, paid or invoiced fees keep their basis but still count towards
                    // SOLL.
                    if (k2aDet.Kosten2Anmeld.IsCancelled() || k2aDet.Kosten2Anmeld.IsPayed() || k2aDet.Kosten2Anmeld.InvoiceCreated() || !k2aDet.Kosten2Anmeld.IsOutstanding()) continue;
                    soll -= k2aDet.Kosten2Anmeld.ComputeTotal();
                    k2aDet.Kosten2Anmeld.KBAS = kosten2Anmeld;
                    soll += k2aDet.Kosten2Anmeld.ComputeTotal();
                    db.Connection.Update(k2aDet.Kosten2Anmeld);
                }
                // This runs for every assignment with fees, even if none was repriced; a null IST
                // counts as 0.
                db.Connection.ExecuteNonQuery("update [DOZENT2KURS] set [SOLL]=@soll, [REST] = (@soll-isnull([IST],0)) where [DOZENT2KURS_ID]=@d2kId", new { soll, d2kId });
            }
        }

        /// <summary>
        /// Returns a basis per cost type of the course. The basis is 1 when KBAS_SELECT is empty;
        /// otherwise it is the statement's result, or 0 when that result converts to null.
        /// </summary>
        public Dictionary<int, decimal> ComputeCalculationBasis(IOrmLiteDbContext db, int kurs_id, int? dozent2KursId = null, int? firma_id = null)
        {
            // UNION drops duplicate rows, so a cost type reached through both planned and actual
            // fees appears once.
            var sql = "select KBAS.KBAS_ID, KOSTEN.KOSTEN_ID, KBAS.KBAS_SELECT "
                + "from KBAS inner join KOSTEN on KBAS.KBAS_id=KOSTEN.KBAS_id "
                + "inner join KOSTEN2KURS on KOSTEN.KOSTEN_ID=KOSTEN2kurs.KOSTEN_ID "
                + "where KOSTEN2KURS.kurs_id = @id "
                + " UNION "
                + "select KBAS.KBAS_ID, KOSTEN.KOSTEN_ID, KBAS.KBAS_SELECT "
                + "from KBAS inner join KOSTEN on KBAS.KBAS_id=KOSTEN.KBAS_id "
                + "inner join KOSTEN2ANMELD on KOSTEN.KOSTEN_ID=KOSTEN2ANMELD.KOSTEN_ID "
                + "inner join DOZENT2KURS on KOSTEN2ANMELD.DOZENT2KURS_ID=DOZENT2KURS.DOZENT2KURS_ID "
                + "where DOZENT2KURS.kurs_id = @id";
            var kostenList = db.Connection.Select<KbasInfo>(sql, new { id = kurs_id });

            // Holds the placeholder values, with keys matched case-insensitively. A missing
            // FIRMA_ID or DOZENT2KURS_ID becomes "0", and KOSTEN_ID is set for each entry and then
            // removed.
            var banana = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) { {nameof(KOSTEN2KURS.KURS_ID), kurs_id.ToString()},
                {"FIRMA_ID", firma_id.HasValue ? firma_id.Value.ToString() : "0"},
                {nameof(KOSTEN2ANMELD.DOZENT2KURS_ID), dozent2KursId.HasValue ? dozent2KursId.Value.ToString() : "0"}
            };
            var regex = new Regex(@"@([\w]+)");
            var kbasDic = new Dictionary<int, decimal>();
            foreach (var kostenEntry in kostenList)
            {
                var kbasSelect = kostenEntry.KBAS_SELECT;
                if (!string.IsNullOrEmpty(kbasSelect))
                {
                    banana["KOSTEN_ID"] = kostenEntry.KOSTEN_ID.ToString();

                    // The regex matches @name tokens such as @KURS_ID. Eval receives them with the
                    // banana values, and SqlTranslator translates the result before it runs.
                    kbasSelect = StringHelper.Eval(banana, kbasSelect, regex, false, null);
                    kbasSelect = SqlTranslator.Translate(kbasSelect);

                    var res = db.Connection.Scalar<object>(kbasSelect).ToDecimal();

                    kbasDic[kostenEntry.KOSTEN_ID] = res.GetValueOrDefault();
                    banana.Remove("KOSTEN_ID");
                }
                else kbasDic[kostenEntry.KOSTEN_ID] = decimal.One;
            }
            return kbasDic;
        }

        /// <summary>
        /// Gives the row shape of the UNION query; its properties are filled from the columns of
        /// the same name.
        /// </summary>
        public class KbasInfo
        {
            public int KOSTEN_ID { get; set; }
            public int KBAS_ID { get; set; }
            public string KBAS_SELECT { get; set; }
        }
    }
}
