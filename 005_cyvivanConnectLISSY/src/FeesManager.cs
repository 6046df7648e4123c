/*
 * Builds and maintains course fees (ERTRAG2KURS rows) and per-registration attendee fees
 * (ERTRAG2ANMELD rows). The private CreateCourseFees pair first decides whether regeneration may
 * run at all, then deletes and rebuilds course rows inside a transaction, splitting each fee into
 * instalments through EvalPaymentSchedule, ComputeDueDate and ComputeScheduledRates. When
 * requested, it then rebuilds attendee fees through CreateAttendeeFees, which applies discounts
 * from GetDiscountInfo and EvalDiscount before the same instalment split. UpdateCalculationBase
 * runs last because it reads the inserted rows, recomputes EBAS factors via ComputeCalculationBase
 * and rewrites the course and registration totals. SqlTranslator and TaxRateRepository are set
 * from outside and are used by the EBAS and tax steps.
 */
using ServiceStack;
using ServiceStack.OrmLite;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

using cyvivan.Connect.LISSY;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY {
    using Ertrag2AnmeldDetails = Ertrag2AnmeldExtensions.Ertrag2AnmeldDetails;

    public partial class FeesManager {
        /// <summary>
        /// Used only by ComputeCalculationBase, which passes each EBAS_SELECT statement through it
        /// before executing it.
        /// </summary>
        public ISqlTranslator SqlTranslator { get; set; }
        /// <summary>
        /// Resolves MWST_CODE values for both course and attendee fees, always keyed to the
        /// course's BEGINN_D, or to today when the course has no start date.
        /// </summary>
        public ITaxRateRepository TaxRateRepository { get; set; }

        #region Course fees

        /// <summary>
        /// Joins the course to its registrations and their BUCH2ANMELD rows. The scalar is zero
        /// when no such row exists, and the caller reads a non-zero value as "payments already
        /// made".
        /// </summary>
        private int CountPayments(IOrmLiteDbContext db, int kursId) {
            var q = db.Connection.From<KURS>()
                .Join<ANMELDUNG>((k, anm) => anm.KURS_ID == k.Id)
                .Join<BUCH2ANMELD>((anm, b2a) => b2a.ANMELD_ID == anm.Id)
                .Where(k => k.Id == kursId);
            return db.Connection.Scalar<int>(q);
        }

        /// <summary>
        /// Returns only assigned ("Zugeordnet") course fees whose ERTRAG has ertrag_neutral "N". A
        /// blank extra constraint is ignored. Otherwise it is appended as raw SQL with its
        /// parameters, so it must use the bracketed table names [ERTRAG2KURS] and [ERTRAG], as
        /// UpdateCalculationBase does.
        /// </summary>
        public List<Ertrag2KursDetails> GetCourseFees(IOrmLiteDbContext db, int kursId, string additionalWhereContraints = null, params object[] whereParams) {
            var q = db.Connection.From<ERTRAG2KURS>()
                .Join<ERTRAG>((e2k, e) => e2k.ERTRAG_ID == e.Id && e.ertrag_neutral == "N")
                .Where(e2k => e2k.KURS_ID == kursId && e2k.STATUS == "Zugeordnet");
            if (!additionalWhereContraints.IsNullOrEmptyAfterTrim()) {
                q.UnsafeAnd(additionalWhereContraints, whereParams);
            }
            return db.Connection.Select<Ertrag2KursDetails>(q);
        }

        /// <summary>
        /// Carries the old and new course values, so that the generation code can tell which
        /// changes happened and pick the matching deletions. The due-date fields come from
        /// ComputeDueDateOptions and IPaymentScheduleOptions.
        /// </summary>
        public class GeneriereKursErtragParamsBase : ComputeDueDateOptions, IPaymentScheduleOptions {
            public int TageAlt { get; set; }
            public int TageNeu { get; set; }
            public decimal UstAlt { get; set; }
            public decimal UstNeu { get; set; }
            public string ZahlplanNeu { get; set; }
            public string ZahlplanAlt { get; set; }
            public DateTime? StartdatumAlt { get; set; }
            public DateTime? EnddatumAlt { get; set; }
            /// <summary>
            /// Standard fees are generated from the dates only for a course that has no fees yet
            /// and whose dates have just been filled in.
            /// </summary>
            public bool SollStdGenAufBasisAnfangEnde(bool gebuehrenBestehen) {
                return !gebuehrenBestehen && AnfangEndeGefuellt();
            }
            /// <summary>
            /// This is true only when the old start and end dates were not both set and the new
            /// KursBeginn and KursEnde both are. For example, old end null with both new dates set
            /// gives true, while both old dates set always gives false.
            /// </summary>
            public bool AnfangEndeGefuellt() {
                var defaultsPesent = StartdatumAlt != null && EnddatumAlt != null;
                var valuesPresent = KursBeginn != null && KursEnde != null;
                return (!defaultsPesent && valuesPresent);
            }

            /// <summary>
            /// Compares UstAlt/UstNeu and TageAlt/TageNeu. When this returns true, CreateCourseFees
            /// writes the new values to KURS.UST and KURS.TAGE after the transaction.
            /// </summary>
            public bool LessonCountOrDaysChanged() {
                return UstAlt != UstNeu || TageAlt != TageNeu;
            }

            /// <summary>
            /// An empty old schedule compared with a null new one counts as a change, because the
            /// comparison is ordinal string inequality.
            /// </summary>
            public bool ChangedPaymentSchedules() {
                return ZahlplanAlt != ZahlplanNeu;
            }
        }

        /// <summary>
        /// This is the full option set for course fee generation. AnyChanges is the gate that
        /// decides whether the generation runs at all.
        /// </summary>
        public class GeneriereKursErtragParams : GeneriereKursErtragParamsBase {
            /// <summary>Default-Gebühren löschen und neu berechnen</summary>
            public bool Force { get; set; }
            public bool SkipRegistrations { get; set; }

            public string ErtragsgruppeAlt { get; set; }
            public string ErtragsgruppeNeu { get; set; }

            public bool ChangedFeeGroup() => ErtragsgruppeAlt != ErtragsgruppeNeu;
            /// <summary>
            /// When this returns false, CreateCourseFees returns at once without touching the
            /// database.
            /// </summary>
            public bool AnyChanges() => LessonCountOrDaysChanged() || ChangedPaymentSchedules() || ChangedFeeGroup() || Force || AnfangEndeGefuellt();
            /// <summary>
            /// The gebuehrenBestehen argument only matters for the date-based case; a fee group
            /// change or Force regenerates standard fees regardless of existing ones.
            /// </summary>
            public bool SollStandardGenerieren(bool gebuehrenBestehen) => ChangedFeeGroup() || Force || SollStdGenAufBasisAnfangEnde(gebuehrenBestehen);
        }

        /// <summary>
        /// Holds the output of ComputeScheduledRates. Total is the undivided fee, and the three
        /// rates are the amounts EvalPaymentSchedule assigns to the first, middle and last
        /// instalments.
        /// </summary>
        public class PaymentScheduleRates {
            public decimal? FirstRate { get; set; }
            public decimal? RegularRate { get; set; }
            public decimal? LastRate { get; set; }
            public decimal? Total { get; set; }
        }

        /// <summary>
        /// Row shape of the union query in ComputeCalculationBase: one EBAS definition and its SQL
        /// text per ERTRAG.
        /// </summary>
        public class EbasInfo {
            public int ERTRAG_ID { get; set; }
            public int EBAS_ID { get; set; }
            public string EBAS_SELECT { get; set; }
        }

        /// <summary>
        /// Stores computed EBAS factors keyed by the pair of EBAS id and ERTRAG id. The same EBAS
        /// can therefore yield a different value for each ERTRAG, because ERTRAG_ID is fed into its
        /// select.
        /// </summary>
        public class ComputedEbasResult {
            private readonly Dictionary<Tuple<int, int>, decimal> _dic = new Dictionary<Tuple<int, int>, decimal>();
            public void SetValue(int ebasId, int ertragId, decimal value) {
                // Setting the same pair again overwrites the earlier value.
                _dic[new Tuple<int, int>(ebasId, ertragId)] = value;
            }

            /// <returns>TRUE wenn ein Datensatz zu EBASID und ERTRAGID vorhanden ist, sonst false</returns>
            public bool Contains(int ebasId, int ertragId) {
                return _dic.ContainsKey(new Tuple<int, int>(ebasId, ertragId));
            }

            /// <summary>
            /// Versucht den Wert für EBAS und Ertrag auszulesen
            /// </summary>
            /// <param name="ebasId">EBAS_ID</param>
            /// <param name="ertragId">ERTRAG_ID</param>
            /// <param name="result">Wert wenn erfolgreich, 1 wenn EBASID == 0, sonst 0</param>
            /// <returns>TRUE wenn der Wert vorhanden ist oder der ebasId 0 ist</returns>
            public bool TryGetValue(int ebasId, int ertragId, out decimal result) {
                // Wenn keine EBAS-ID verwendet wird, immer 1
                if (ebasId == 0) {
                    result = decimal.One;
                    return true;
                }

                return _dic.TryGetValue(new Tuple<int, int>(ebasId, ertragId), out result);
            }
        }

        /// <summary>
        /// Row shape for the absolute discount queries in GetDiscountInfo; only BETRAG is read from
        /// it.
        /// </summary>
        public class AbsErmGruppenInfo {
            public string ERMGRUPPE { get; set; }
            public int ERTRAG_ID { get; set; }
            public decimal BETRAG { get; set; }

            public override string ToString() {
                return $"{this.ERMGRUPPE} ({this.ERTRAG_ID}): {this.BETRAG} EUR";
            }
        }

        #region Generate

        /// <summary>
        /// Decides whether course fees may be regenerated, then hands off to the overload below. It
        /// returns without doing anything when the course id is below 1 or no option changed. When
        /// registrations already have payments, it sets the out flag and stops. When registrations
        /// exist, the callback decides whether attendee fees are rebuilt, and a null answer (or a
        /// null callback) cancels the whole step. A course without registrations never rebuilds
        /// attendee fees, because the flag stays false.
        /// </summary>
        private void CreateCourseFees(IOrmLiteDbContext dbContext, int kursId, GeneriereKursErtragParams options, Func<bool?> updateAttendeeFees, out bool gezahlteGebuerenVorhanden) {
            gezahlteGebuerenVorhanden = false;
            var recomputeAttendeeFees = (bool?)false;
            if (kursId < 1 || !options.AnyChanges()) {
                return;
            }
            var registrations = AnmeldungExtensions.ZaehleAnmeldungen(dbContext, kursId);
            if (registrations > 0) {
                var payments = CountPayments(dbContext, kursId); // Keine Änderung zulässig: es existieren bereits Gebühren und Zahlungen sind bereits erfolgt
                if (payments > 0) {
                    gezahlteGebuerenVorhanden = true;
                    return;
                }
                recomputeAttendeeFees = updateAttendeeFees?.Invoke();
                if (!recomputeAttendeeFees.HasValue) {
                    return;
                }
            }

            CreateCourseFees(dbContext, kursId, options, recomputeAttendeeFees.Value);
        }
        /// <summary>
        /// Rebuilds a course's fee rows from the current ones and the options, then optionally
        /// rebuilds attendee fees, and finally recalculates EBAS and totals.
        /// </summary>
        private void CreateCourseFees(IOrmLiteDbContext db, int kursId, GeneriereKursErtragParams options, bool recomputeAttendeeFees) {
            var e2kList = this.GetCourseFees(db, kursId);
            // Measured before any deletion, so the later standard-generation decision sees whether
            // fees existed on entry.
            var defaultFeesExisting = (e2kList.Count > 0);
            var sollStdGenerieren = options.SollStandardGenerieren(defaultFeesExisting);
            // The course is loaded only for BEGINN_D, the date for the tax rate lookup.
            var kurs = db.Connection.SingleById<KURS>(kursId);

            // Only the deletions and course-row inserts are inside this transaction. The KURS
            // update, history entry, attendee fee rebuild and EBAS recalculation below run after
            // the commit.
            using (var tx = db.BeginTransaction()) {
                // Default-Preise neu generieren
                if (options.Force) {
                    // Alle Standardpreise löschen
                    var q = db.Connection.From<ERTRAG2KURS>().Where(e2k => e2k.KURS_ID == kursId);
                    // This removes every ERTRAG2KURS row of the course, including neutral or
                    // non-assigned ones that GetCourseFees did not load. The in-memory list is
                    // cleared so that only standard fees are inserted afterwards.
                    db.Connection.Delete(q);
                    e2kList.Clear();
                }
                else {
                    // Manuelle Änderung Ertragsgruppe
                    if (options.ChangedFeeGroup() && options.ErtragsgruppeAlt != "Allgemein") {
                        // Only rows whose ERTRAG belongs to the old group are deleted, and fees of
                        // the group "Allgemein" are kept. The list is trimmed the same way, so the
                        // removed fees are not re-inserted.
                        var q = db.Connection.From<ERTRAG2KURS>()
                            .Join<ERTRAG>((e2k, e) => e2k.ERTRAG_ID == e.Id && e.ERTRAG_VORTYP == options.ErtragsgruppeAlt)
                            .Where(e2k => e2k.KURS_ID == kursId);
                        db.Connection.Delete(q);
                        e2kList.RemoveAll(x => x.ERTRAG_VORTYP == options.ErtragsgruppeAlt);
                    }
                    // Manuelle Änderung Zahlungsplan
                    if (options.ChangedPaymentSchedules()) {
                        // All course rows are deleted. The remaining list entries are then rebuilt
                        // as single fees and re-inserted below under the new schedule.
                        var q = db.Connection.From<ERTRAG2KURS>().Where(e2k => e2k.KURS_ID == kursId);
                        db.Connection.Delete(q);
                        // Falls TYP = R existiert muss Preis pro Ertrag neu berechnet werden
                        if (e2kList.Any(x => x.IsRate())) {
                            // Nach ERTRAG_ID / Typ gruppieren und Preise addieren
                            var d = e2kList
                                .Where(x => x.IsRate())
                                .GroupBy(x => x.ERTRAG_ID.ToString() + "||" + (x.TYP == "R" ? "R" : x.Id.ToString()))
                                .Select(x => {
                                    var e = x.First();
                                    if (e.IsRate()) {
                                        e.PREIS = x.Sum(y => y.PREIS);
                                    }

                                    return e;
                                })
                                .ToArray();
                            e2kList.RemoveAll(x => x.IsRate());
                            e2kList.AddRange(d);
                        }

                        // Resetting Id to 0 marks each entry for the insertion loop below, and
                        // clearing TYP, LFD and ZAHLUNGSPLAN lets EvalPaymentSchedule split it
                        // afresh.
                        e2kList.ForEach(e2k => {
                            e2k.Id = 0;
                            e2k.TYP = null;
                            e2k.LFD = null;
                            e2k.ZAHLUNGSPLAN = null;
                        });
                    }
                }

                // Default-Preise neu generieren
                if (options.SollStandardGenerieren(defaultFeesExisting)) {
                    // Defaults are skipped for any ERTRAG already present in the list, so a fee
                    // that is kept or re-inserted is not doubled.
                    var defaultes = GetDefaultCourseFees(db, options.ErtragsgruppeNeu)
                        .OrderBy(e => e.ERTRAG_BEZ)
                        .Where(x => !e2kList.Any(e2k => e2k.ERTRAG_ID == x.ERTRAG_ID))
                        .Select(e => {
                            var eba = 1; // Defaults with EBAS are not yet supported
                            e.KURS_ID = kursId;
                            e.PREIS = e.ERTRAG_PREIS;
                            e.EBAS = eba;

                            if (!string.IsNullOrWhiteSpace(e.MWST_CODE)) {
                                // If the tax rate is found, the code is replaced by its TaxRateId
                                // and MWST_SATZ becomes Percentage over 100. Otherwise both stay
                                // as loaded.
                                if (TaxRateRepository.TryGetById(db, e.MWST_CODE, kurs.BEGINN_D ?? DateTime.Today, out var rate)) {
                                    e.MWST_CODE = rate.TaxRateId;
                                    e.MWST_SATZ = rate.Percentage / 100;
                                }
                            }

                            // This is the starting due date; EvalPaymentSchedule may replace it
                            // per instalment.
                            e.DATUM = options.FaelligkeitAbsolut;
                            e.STATUS = "Zugeordnet";
                            e.TYP = null;
                            e.LFD = null;
                            e.ZAHLUNGSPLAN = options.ZahlplanNeu;
                            // AUTO "J" marks the fee as EBAS-driven, so UpdateCalculationBase,
                            // which skips AUTO "N", will later rewrite its EBAS.
                            e.AUTO = e.EBAS_ID > 0 ? "J" : "N";
                            e.INFO = null;
                            return e;
                        });
                    e2kList.AddRange(defaultes);
                }
                // The deletions and the inserts below run inside the same transaction.

                // Zahlungsplan evaluieren
                foreach (var e2k in e2kList.Where(x => x.Id == 0)) {
                    // Only list entries with Id 0 are scheduled and inserted, that is the entries
                    // reset above and any defaults carrying Id 0. Entries that kept their Id are
                    // already stored.
                    foreach (var scheduledE2k in this.EvalPaymentSchedule(db, kursId, e2k, options)) {
                        // A row counts as existing when the course and ERTRAG match, and for
                        // instalments also LFD. The scalar is zero when nothing matches, and only
                        // then is a row inserted, which keeps repeated ERTRAG entries from
                        // producing duplicates.
                        var existsScheduledE2k = db.Connection.From<ERTRAG2KURS>().Where(x => x.KURS_ID == kursId && x.ERTRAG_ID == scheduledE2k.ERTRAG_ID);
                        if (scheduledE2k.IsRate()) {
                            existsScheduledE2k.And(x => x.LFD == scheduledE2k.LFD);
                        }
                        if (db.Connection.Scalar<int>(existsScheduledE2k) == 0) {
                            var newE2k = scheduledE2k.ToErtrag2Kurs();
                            // Each inserted row gets an id from NummernExtensions and a new ROWID.
                            newE2k.Id = NummernExtensions.GetNextId(db, 1);
                            newE2k.ROWID = Guid.NewGuid();
                            db.Connection.Insert(newE2k);
                        }
                    }
                }
                tx.Commit();
            }

            // EBAS-Berechnung muss Füllen der GEP-Gebühren nachfolgen
            if (options.LessonCountOrDaysChanged()) {
                db.Connection.ExecuteNonQuery("update [KURS] set [UST]=@ust, [TAGE]=@tage where [KURS_ID]=@kursId", new { ust = options.UstNeu, tage = options.TageNeu, kursId = kursId });
            }
            // A history entry is written every time generation gets past the initial checks, even
            // when only the dates or schedule changed.
            HistorieExtensions.AddHistorie(db, kursId, "Änderung", "Kursgebühr geändert", "Kursgebühr wurde aufgrund einer Änderung neu berechnet.", 0);

            // Anmelder-Gebühren erstellen
            if (sollStdGenerieren & recomputeAttendeeFees) { // Anmelder-Positionen auch neu generieren?
                var registrations = AnmeldungExtensions.LadeAnmeldungen(db, kursId, false);
                foreach (var reg in registrations) {
                    // Only attendee fees without an invoice, export or reminder date are removed,
                    // so invoiced or exported positions survive; CreateAttendeeFees skips fees
                    // whose ERTRAG already has a kept position.
                    db.Connection.ExecuteNonQuery("delete from [ERTRAG2ANMELD] where [ANMELD_ID] = @anmeldId and [ADATUM] is null and [EXPORT_DATUM] is null and [RDATUM] is null", new { anmeldId = reg.Id });
                    var keptErtragIds = db.Connection.Column<int?>("select [ERTRAG_ID] from [ERTRAG2ANMELD] where [ANMELD_ID] = @anmeldId", new { anmeldId = reg.Id });
                    CreateAttendeeFees(db, reg, options, e2kList.Where(x => !keptErtragIds.Contains(x.ERTRAG_ID)).ToList());
                }
            }

            // This must follow all inserts, because it reads the new course and attendee rows to
            // set their EBAS factors and the course and registration totals.
            UpdateCalculationBase(db, kursId);
        }
        #endregion

        /// <summary>
        /// An iterator that yields the fee either unsplit or as RPLAN_ANZAHL instalments. Callers
        /// insert each yielded item as they enumerate, so nothing happens until enumeration. With
        /// no schedule name, the incoming fee itself is yielded with only its date moved.
        /// </summary>
        public IEnumerable<T> EvalPaymentSchedule<T>(IOrmLiteDbContext dbContext, int courseId, T e2k, IPaymentScheduleOptions options) where T : IErtrag {
            if (options.ZahlplanNeu.IsNullOrEmpty()) {
                e2k.DATUM = e2k.DATUM.MoveToWeekday();
                yield return e2k;
                yield break;
            }

            var paymentSchedule = dbContext.Connection.Single<RPLAN>(rp => rp.RPLAN_BEZ == options.ZahlplanNeu);
            // A schedule that is not found or has a single instalment yields the fee unsplit,
            // only moved onto a weekday.
            if (paymentSchedule != null && paymentSchedule.RPLAN_ANZAHL > 1) {
                // The rates and the base due date are computed once; the loop then only picks a
                // rate and offsets the date per instalment.
                var rates = this.ComputeScheduledRates(paymentSchedule, e2k.PREIS);
                var dueDate = this.ComputeDueDate(paymentSchedule, options.KursBeginn, options.KursEnde, options.FaelligkeitAbsolut, options.AnmeldeDatum);
                for (var i = 0; i < paymentSchedule.RPLAN_ANZAHL; i++) {
                    // Each instalment gets LFD 1 to RPLAN_ANZAHL, TYP "R" and the schedule name,
                    // which GetCourseFees callers and the duplicate check above rely on.
                    e2k = (T)e2k.Clone();
                    e2k.LFD = i + 1;
                    e2k.TYP = "R";
                    e2k.ZAHLUNGSPLAN = paymentSchedule.RPLAN_BEZ;
                    // The first instalment takes FirstRate, the last takes LastRate and any in
                    // between take RegularRate. With two instalments there is no middle one.
                    if (i == 0) {
                        e2k.PREIS = rates.FirstRate;
                    }
                    else if (i + 1 == paymentSchedule.RPLAN_ANZAHL) {
                        e2k.PREIS = rates.LastRate;
                    }
                    else {
                        e2k.PREIS = rates.RegularRate;
                    }

                    // The offset is counted from the base due date, not from the previous
                    // instalment. For example, "vierteljährlich" with i = 2 gives six months after
                    // dueDate. Without a due date or with another rhythm, DATUM is left as the
                    // clone carries it.
                    if (dueDate != null) {
                        if (paymentSchedule.RPLAN_RHYTHMUS == "monatlich") {
                            e2k.DATUM = dueDate.Value.AddMonths(i);
                        }
                        else if (paymentSchedule.RPLAN_RHYTHMUS == "vierteljährlich") {
                            e2k.DATUM = dueDate.Value.AddMonths(i * 3);
                        }
                        else if (paymentSchedule.RPLAN_RHYTHMUS == "halbjährlich") {
                            e2k.DATUM = dueDate.Value.AddMonths(i * 6);
                        }
                        else if (paymentSchedule.RPLAN_RHYTHMUS == "jährlich") {
                            e2k.DATUM = dueDate.Value.AddYears(i);
                        }
                    }
                    // Only later instalments are moved to the fixed day of month; the first keeps
                    // the computed due date. A RPLAN_NORM_ZUM beyond the month's length is capped
                    // at the month's last day.
                    if (i > 0) {
                        if (paymentSchedule.RPLAN_NORM_ZUM != null) {
                            if (e2k.DATUM.HasValue) {
                                e2k.DATUM = new DateTime(e2k.DATUM.Value.Year, e2k.DATUM.Value.Month, Math.Min(paymentSchedule.RPLAN_NORM_ZUM.Value, DateTime.DaysInMonth(e2k.DATUM.Value.Year, e2k.DATUM.Value.Month)));
                            }
                        }
                    }

                    e2k.DATUM = e2k.DATUM.MoveToWeekday();
                    yield return e2k;
                }

                e2k.DATUM = dueDate;
                e2k.PREIS = rates.Total;
                e2k.LFD = null;
                e2k.TYP = null;
                e2k.ZAHLUNGSPLAN = null;
            }
            else {
                e2k.DATUM = e2k.DATUM.MoveToWeekday();
                yield return e2k;
            }
        }

        /// <summary>
        /// Picks the anchor date by RPLAN_START_DATUM: "B" uses kursBeginn, "E" kursEnde, "F"
        /// faelligkeit and "A" anmeldung. RPLAN_START_REL "V" subtracts RPLAN_START_ANZ days, "N"
        /// adds them, and anything else keeps the anchor as is. A null count counts as 0. For
        /// example, "B" with "V" and 14 gives 14 days before course start. An unknown code or a
        /// missing anchor falls back to faelligkeit.
        /// </summary>
        private DateTime? ComputeDueDate(RPLAN rplan, DateTime? kursBeginn, DateTime? kursEnde, DateTime? faelligkeit, DateTime? anmeldung) {
            if (rplan.RPLAN_START_DATUM == "B" && kursBeginn != null) {
                if (rplan.RPLAN_START_REL == "V") {
                    return kursBeginn.Value.AddDays(-1 * (rplan.RPLAN_START_ANZ ?? 0));
                }
                else if (rplan.RPLAN_START_REL == "N") {
                    return kursBeginn.Value.AddDays(rplan.RPLAN_START_ANZ ?? 0);
                }
                else {
                    return kursBeginn;
                }
            }
            else if (rplan.RPLAN_START_DATUM == "E" && kursEnde != null) {
                if (rplan.RPLAN_START_REL == "V") {
                    return kursEnde.Value.AddDays(-1 * (rplan.RPLAN_START_ANZ ?? 0));
                }
                else if (rplan.RPLAN_START_REL == "N") {
                    return kursEnde.Value.AddDays(rplan.RPLAN_START_ANZ ?? 0);
                }
                else {
                    return kursEnde;
                }
            }
            else if (rplan.RPLAN_START_DATUM == "F" && faelligkeit != null) {
                if (rplan.RPLAN_START_REL == "V") {
                    return faelligkeit.Value.AddDays(-1 * (rplan.RPLAN_START_ANZ ?? 0));
                }
                else if (rplan.RPLAN_START_REL == "N") {
                    return faelligkeit.Value.AddDays(rplan.RPLAN_START_ANZ ?? 0);
                }
                else {
                    return faelligkeit;
                }
            }
            else if (rplan.RPLAN_START_DATUM == "A" && anmeldung != null) {
                if (rplan.RPLAN_START_REL == "V") {
                    return anmeldung.Value.AddDays(-1 * (rplan.RPLAN_START_ANZ ?? 0));
                }
                else if (rplan.RPLAN_START_REL == "N") {
                    return anmeldung.Value.AddDays(rplan.RPLAN_START_ANZ ?? 0);
                }
                else {
                    return anmeldung;
                }
            }
            else {
                return faelligkeit;
            }
        }

        /// <summary>
        /// A positive RPLAN_BETRAG_START is a percentage of the total taken as the first
        /// instalment. For example, a total of 1000 with 20 and 5 instalments gives a first rate of
        /// 200, a regular rate of 800 / 4 = 200, and a last rate of 800 - 3 * 200 = 200. A null
        /// total makes every rate null.
        /// </summary>
        public PaymentScheduleRates ComputeScheduledRates(RPLAN rplan, decimal? total) {
            var result = new PaymentScheduleRates() { Total = total };
            if (rplan.RPLAN_BETRAG_START != null && rplan.RPLAN_BETRAG_START > 0) {
                result.FirstRate = result.Total * rplan.RPLAN_BETRAG_START / 100m;
                var restPayments = result.Total - result.FirstRate;
                decimal? payments = rplan.RPLAN_ANZAHL - 1;
                // The remainder is divided by RPLAN_ANZAHL - 1, the instalments after the first;
                // any rounding difference lands in LastRate.
                result.RegularRate = restPayments / payments;
                var lastPayments = result.Total - result.FirstRate;
                decimal? regularPayments = rplan.RPLAN_ANZAHL - 2;
                result.LastRate = lastPayments - (regularPayments * result.RegularRate);
            }
            else {
                // Alle Raten sind gleich hoch
                result.FirstRate = result.Total / rplan.RPLAN_ANZAHL;
                result.RegularRate = result.Total / rplan.RPLAN_ANZAHL;
                result.LastRate = result.Total - (((decimal?)(rplan.RPLAN_ANZAHL - 1)) * result.RegularRate);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Aktualisiert die Berechnungsgrundlagen der für diesen Kurs hinterlegten Positionen und gibt zurück, ob schon Zahlungen vorhanden sind.
        /// </summary>
        public bool UpdateCalculationBase(IOrmLiteDbContext dbContext, int kursId, bool onlyCourse = false) {
            // This stays false when onlyCourse is set, because attendee fees are then not read at
            // all.
            var paid = false;
            // Only fees flagged automatic (a null AUTO counts as automatic through isnull) whose
            // ERTRAG has an EBAS are updated; other course fees keep their stored EBAS.
            var courseFees = this.GetCourseFees(dbContext, kursId, "isnull([ERTRAG2KURS].[AUTO],' ') != 'N' and [ERTRAG].[EBAS_ID]>0");

            // Kurs EBAS berechnen
            var ebasResult = ComputeCalculationBase(dbContext, kursId);
            foreach (var fee in courseFees) {
                // A course fee is updated only when a factor was computed for its EBAS and ERTRAG
                // pair.
                if (ebasResult.TryGetValue(fee.EBAS_ID ?? 0, fee.ERTRAG_ID, out var ebas)) {
                    var e2k = fee.ToErtrag2Kurs();
                    e2k.EBAS = ebas;
                    dbContext.Connection.Update(e2k);
                }
            }

            // Kurs GEP-Gebüh (Summe der Gebühren) neu berechnen
            dbContext.Connection.ExecuteNonQuery("update KURS set GEP_GEB = (select sum(PREIS * EBAS) from ERTRAG2KURS e2k where e2k.KURS_ID = @kursId) where KURS_ID = @kursId", new {kursId = kursId});
            if (!onlyCourse) {

                // Anmeldungen iterieren
                var anmeldGebuehren = Ertrag2AnmeldExtensions.GetAllAttendeeFees(dbContext, kursId);

                paid = anmeldGebuehren.Any(x => x.Ertrag2Anmeld.IsPayed());

                // Gebühren pro Anmeldung ..
                foreach (var regFees in anmeldGebuehren.GroupBy(x => x.Ertrag2Anmeld.ANMELD_ID)) {
                    var fees = regFees.ToList();
                    // The registration total starts from all of its fee rows and is then only
                    // adjusted by the differences of the fees re-priced below.
                    var soll = fees.Sum(x => x.Ertrag2Anmeld.ComputeTotal());
                    var anmeldId = regFees.Key;

                    // Betrag-Soll der Gebühren pro Anmeldung neu berechnen und ...
                    foreach (var fee in fees.Where(x => x.Ertrag2Anmeld.AUTO != "N" && x.Ertrag.EBAS_ID > 0)) {
                        // Without a computed factor, the fee falls back to an EBAS of 1.
                        if (!ebasResult.TryGetValue(fee.Ertrag.EBAS_ID, fee.Ertrag.Id, out var ebas)) {
                            ebas = 1;
                        }

                        // Only open fees (not cancelled, paid or invoiced, and still outstanding)
                        // are re-priced. Their old total is taken out of soll and the total with
                        // the new EBAS added back, so all other fees keep their recorded amounts.
                        if (!fee.Ertrag2Anmeld.IsCancelled() && !fee.Ertrag2Anmeld.IsPayed() && !fee.Ertrag2Anmeld.InvoiceCreated() && fee.Ertrag2Anmeld.IsOutstanding()) {
                            soll -= fee.Ertrag2Anmeld.ComputeTotal();
                            fee.Ertrag2Anmeld.EBAS = ebas;
                            soll += fee.Ertrag2Anmeld.ComputeTotal();
                            dbContext.Connection.Update(fee.Ertrag2Anmeld);
                        }
                    }

                    // ... Anmeldung Betrag-Soll neu berechnen
                    dbContext.Connection.ExecuteNonQuery("update [ANMELDUNG] set [SOLL]=@soll, [REST] = (@soll-isnull([IST],0)) where [ANMELD_ID]=@anmeldId", new {soll = soll, anmeldId = anmeldId});
                }
            }


            return paid;
        }

        /// <summary>
        /// Computes one factor per EBAS and ERTRAG pair used by the course's own fees or its
        /// registrations' fees. The UNION removes pairs that occur on both sides.
        /// </summary>
        public ComputedEbasResult ComputeCalculationBase(IOrmLiteDbContext db, int kursId, int? anmeldId = null, int? firma_id = null) {
            var sql = "select ebas.EBAS_ID, ertrag.ERTRAG_ID, ebas.EBAS_SELECT from ebas inner join ERTRAG on ebas.ebas_id=ertrag.ebas_id " +
                      "inner join ERTRAG2KURS on ertrag.ERTRAG_ID=ertrag2kurs.ERTRAG_ID " +
                      "where ERTRAG2KURS.kurs_id = @kursId " +
                      " UNION " +
                      "select ebas.EBAS_ID, ertrag.ERTRAG_ID, ebas.EBAS_SELECT from ebas inner join ERTRAG on ebas.ebas_id=ertrag.ebas_id " +
                      "inner join ERTRAG2ANMELD on ertrag.ERTRAG_ID=ERTRAG2ANMELD.ERTRAG_ID " +
                      "inner join anmeldung on ERTRAG2ANMELD.anmeld_id=anmeldung.anmeld_id " +
                      "where anmeldung.kurs_id = @kursId";

            var kursEbases = db.Connection.Select<EbasInfo>(sql, new {kursId});
            // Keys are matched case-insensitively. KURS_ID is always present, while ANMELD_ID and
            // FIRMA_ID are present only when passed.
            var internalFields = new Dictionary<string, string>(System.StringComparer.CurrentCultureIgnoreCase) {{ "KURS_ID", kursId.ToString() }};
            if (anmeldId.HasValue) {
                internalFields["ANMELD_ID"] = anmeldId.Value.ToString();
            }
            if (firma_id.HasValue) {
                internalFields["FIRMA_ID"] = firma_id.Value.ToString();
            }

            // Matches @name placeholders in the stored select; the regex and the field dictionary
            // are handed to StringHelper.Eval together.
            var paramExtractor = new Regex(@"@([\w]+)");
            var result = new ComputedEbasResult();
            foreach (var ebas in kursEbases) {
                var select = ebas.EBAS_SELECT;
                if (!string.IsNullOrWhiteSpace(select)) {
                    // Set per row and overwritten by the next one, so each select sees its own
                    // ERTRAG id.
                    internalFields["ERTRAG_ID"] = ebas.ERTRAG_ID.ToString();
                    select = StringHelper.Eval(internalFields, select, paramExtractor, false, null);
                    select = SqlTranslator.Translate(select); // SQL-Anweisung übersetzen
                    // When StringHelper.ToDecimal yields no value, the factor is 0 rather than 1.
                    var value = StringHelper.ToDecimal(db.Connection.Scalar<object>(select)).GetValueOrDefault(0);
                    result.SetValue(ebas.EBAS_ID, ebas.ERTRAG_ID, value);
                }
                else {
                    // An EBAS without select text gives a factor of 1.
                    result.SetValue(ebas.EBAS_ID, ebas.ERTRAG_ID, 1);
                }
            }
            return result;
        }

        #region Erstellen Gebühren Anmelder-Ebene

        #region Methods

        /// <summary>
        /// Creates the attendee fee rows for one registration from the given course fees, then
        /// recalculates and returns its balance. An empty or null input returns an empty balance
        /// without touching the database. Neutral fees are skipped. The rows are inserted directly,
        /// without a transaction of their own.
        /// </summary>
        public AnmeldungExtensions.AnmeldungSaldo CreateAttendeeFees(IOrmLiteDbContext db, ANMELDUNG anm, IPaymentScheduleOptions dueDateInfos, IEnumerable<Ertrag2KursDetails> e2kInfos) {
            if (e2kInfos.IsNullOrEmpty()) {
                return new AnmeldungExtensions.AnmeldungSaldo();
            }

            // When accounting details are found, their KT, KST and SK override the course fee's
            // values for every created row.
            var fibu = Ertrag2AnmeldExtensions.GetAccountingDetails(db, anm.KURS_ID, anm.DEBITOR, anm.TEILN_ID, anm.FIRMA_ID);
            var kurs = db.Connection.SingleById<KURS>(anm.KURS_ID);
            foreach (var kurs2ErtragInfo in e2kInfos.Where(x => !x.ERTRAG_NEUTRAL.ToBoolean())) {
                // FaelligkeitAbsolut is shared across iterations and belongs to the caller. It is
                // filled from the course fee's date only when empty and restored in the finally
                // block, even when an insert throws.
                var dueDateSave = dueDateInfos.FaelligkeitAbsolut;
                try {
                    dueDateInfos.FaelligkeitAbsolut =
                        dueDateInfos.FaelligkeitAbsolut ??
                        kurs2ErtragInfo.DATUM;

                    var newE2a = new ERTRAG2ANMELD {
                        ANMELD_ID = anm.Id,
                        FIRMA_ID = anm.FIRMA_ID,
                        ERTRAG_ID = kurs2ErtragInfo.ERTRAG_ID,
                        ERTRAG2KURS_ID = kurs2ErtragInfo?.Id,
                        KONTO_ID = anm.KONTO_ID,
                        DEBITOR = anm.DEBITOR ?? "Teilnehmer",
                        RECHNUNG_ID = anm.RECHNUNG_ID,
                        RECHNUNG = anm.RECHNUNG ?? "Teilnehmer",
                        DATUM = dueDateInfos.ComputeDueDate(),
                        ZAHLFORM = anm.ZAHLFORM,
                        STATUS = "Zugeordnet",
                        EBAS = kurs2ErtragInfo.EBAS,
                        PREIS = kurs2ErtragInfo.PREIS,
                        ERMSATZ = null,
                        ERMGRUPPE = null,
                        AUTO = kurs2ErtragInfo.AUTO,
                        KT = fibu != null ? fibu.KT : kurs2ErtragInfo.KT,
                        KST = fibu != null ? fibu.KST : kurs2ErtragInfo.KST,
                        SK = fibu != null ? fibu.SK : kurs2ErtragInfo.SK,
                        TYP = null,
                        ZAHLUNGSPLAN = null,
                        LFD = null,
                        ADATUM = null,
                        SDATUM = null,
                        BNUMMER = null,
                        STORNO = null,
                        EDATUM = null,
                        EXPORT_DATUM = null,
                        GEBUCHT = null,
                        INFO = null,
                        FIBU_ID = null,
                        NUMMER = null,
                        RDATUM = null
                    };
                    if (!string.IsNullOrWhiteSpace(kurs2ErtragInfo.MWST_CODE)) {
                        if (TaxRateRepository.TryGetById(db, kurs2ErtragInfo.MWST_CODE, kurs.BEGINN_D ?? DateTime.Today, out var rate)) {
                            newE2a.MWST_CODE = rate.TaxRateId;
                            newE2a.MWST_SATZ = rate.Percentage / 100;
                        }
                    }

                    // SEPA dates are computed only for the payment form "Abbuchung".
                    if (newE2a.ZAHLFORM == "Abbuchung") {
                        db.ComputeSepaDates(newE2a);
                    }

                    decimal? ermSatz = null;
                    // A discount is looked up only when the registration has a discount group and
                    // the ERTRAG is not marked ERTRAG_IMMER. A FIRMA_ID above 0 selects the
                    // company discount tables.
                    if (!anm.ERMGRUPPE.IsNullOrEmpty() && !kurs2ErtragInfo.ERTRAG_IMMER.ToBoolean()) {
                        ermSatz = GetDiscountInfo(db, dueDateInfos.ErmTyp, anm.ERMGRUPPE, anm.FIRMA_ID > 0, kurs2ErtragInfo.ERTRAG_ID);
                    }
                    // This is called even without a rate so that the discount fields are
                    // normalised for the chosen discount type.
                    EvalDiscount(newE2a, anm.ERMGRUPPE, ermSatz, dueDateInfos.ErmTyp);
                    // Each instalment is its own row with a new id and ROWID.
                    foreach (var scheduled in EvalPaymentSchedule(db, anm.KURS_ID, newE2a, dueDateInfos)) {
                        scheduled.Id = NummernExtensions.GetNextId(db, 1);
                        scheduled.ROWID = Guid.NewGuid();
                        db.Connection.Insert(scheduled);
                    }
                }
                finally {
                    dueDateInfos.FaelligkeitAbsolut = dueDateSave;
                }
            }

            // The recomputed totals are copied onto the passed registration object as well as
            // returned.
            var saldo = AnmeldungExtensions.ComputeTotals(db, anm.Id, true);
            anm.SOLL = saldo.Soll;
            anm.IST = saldo.Ist;
            anm.REST = saldo.Rest;
            return saldo;
        }

        /// <summary>
        /// Berechnet den Preis für einen Ertrag mit Berücksichtigung des Rabattsatzkodes (Rabattgruppe/Großteilnehmer).
        /// </summary>
        private static void EvalDiscount(ERTRAG2ANMELD e2a, string ermGruppe, decimal? ermSatz, DiscountType ermTyp) {
            if(ermTyp == DiscountType.relative) {
                if(e2a.ERMSATZ != null && e2a.ERMSATZ>0 && e2a.ERMSATZ < 100) {
                    e2a.PREIS = e2a.PREIS * (100m / (100m - e2a.ERMSATZ));
                }
                if (ermSatz != null && ermSatz.Value > 0) {
                    e2a.ERMGRUPPE = ermGruppe;
                    e2a.ERMSATZ = ermSatz;
                    e2a.PREIS =  e2a.PREIS - (e2a.PREIS * (ermSatz ?? 0) / 100m);
                    return;
                }
                e2a.ERMGRUPPE = null;
                e2a.ERMSATZ = null;
                return;
            }
            else if(ermTyp == DiscountType.absolute) {
                // The absolute amount is spread over EBAS units. A discount of 30 with EBAS 3
                // lowers PREIS by 10, so PREIS times EBAS drops by 30. Without a positive EBAS,
                // the whole amount is taken from PREIS.
                if(e2a.ERMSATZ != null && e2a.ERMSATZ > 0) {
                    if(e2a.EBAS != null && e2a.EBAS > 0) {
                        e2a.PREIS = e2a.PREIS + ( e2a.ERMSATZ / e2a.EBAS );
                    }
                    else {
                        e2a.PREIS = e2a.PREIS + e2a.ERMSATZ;
                    }
                }

                if (ermSatz != null && ermSatz.Value > 0) {
                    if(e2a.EBAS != null && e2a.EBAS > 0) {
                        e2a.PREIS = e2a.PREIS - ( ermSatz / e2a.EBAS );
                    }
                    else {
                        e2a.PREIS = e2a.PREIS - ermSatz;
                    }
                }
                else {
                    e2a.ERMGRUPPE = null;
                    e2a.ERMSATZ = null;
                }
                // On the absolute path, ERMGRUPPE always ends as the passed group and ERMSATZ as
                // null, whichever branch ran above.
                e2a.ERMGRUPPE = ermGruppe;
                e2a.ERMSATZ = null;
                return;
            }
            else {
                e2a.ERMGRUPPE = null;
                e2a.ERMSATZ = null;
                return;
            }
        }

        /// <summary>
        /// Returns null for a blank group name or an unknown discount type. Absolute amounts come
        /// from ERTRAG2FIRMERM (company) or ERTRAG2TEILERM (participant) for that ERTRAG and group,
        /// with a null ERTRAG id sent as 0. Relative rates come from the SATZ of RBGRUPPEN or
        /// ERMGRUPPEN by name. A missing row yields null.
        /// </summary>
        private static decimal? GetDiscountInfo(IOrmLiteDbContext db, DiscountType discountType, string discountName, bool isCompany, int? ertragId = null) {
            if (string.IsNullOrWhiteSpace(discountName)) {
                return null;
            }

            if (discountType == DiscountType.absolute) {
                if (isCompany) {
                    return db.Connection.Single<AbsErmGruppenInfo>("select [RBGRUPPEN].BEZ as ERMGRUPPE, [ERTRAG2FIRMERM].ERTRAG_ID as ERTRAG_ID, [ERTRAG2FIRMERM].BETRAG as BETRAG " +
                                                        "from [ERTRAG2FIRMERM] inner join [RBGRUPPEN] on [RBGRUPPEN].[RBGRUPPEN_ID] = [ERTRAG2FIRMERM].[RBGRUPPEN_ID] " +
                                                        "where [ERTRAG2FIRMERM].ERTRAG_ID=@eid and [RBGRUPPEN].BEZ=@ermGruppe", new {eid = ertragId.GetValueOrDefault(0), ermGruppe = discountName})?.BETRAG;
                }
                return db.Connection.Single<AbsErmGruppenInfo>("select ERMGRUPPEN.BEZ as ERMGRUPPE, ERTRAG2TEILERM.ERTRAG_ID as ERTRAG_ID, ERTRAG2TEILERM.BETRAG as BETRAG " +
                                                    "from [ERTRAG2TEILERM] inner join [ERMGRUPPEN] on [ERMGRUPPEN].[ERMGRUPPEN_ID] = [ERTRAG2TEILERM].[ERMGRUPPEN_ID] " +
                                                    "where ERTRAG2TEILERM.ERTRAG_ID=@eid and ERMGRUPPEN.BEZ=@ermGruppe", new {eid = ertragId.GetValueOrDefault(0), ermGruppe = discountName})?.BETRAG;
            }

            if (discountType == DiscountType.relative) {
                return isCompany ? db.Connection.Single<RBGRUPPEN>(x => x.BEZ == discountName)?.SATZ : db.Connection.Single<ERMGRUPPEN>(x => x.BEZ == discountName)?.SATZ;
            }

            return null;
        }

        #endregion

        #endregion
    }
}
