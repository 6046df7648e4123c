/*
 * Extension methods for fee rows (ERTRAG2ANMELD) that belong to a registration. Status checks such
 * as paid, cancelled and outstanding are worked out only from date fields and the payment form.
 * Read helpers load fee rows together with their ERTRAG through OrmLite joins, and find
 * cost-centre and account data with a fallback to the course. The methods that write change the
 * given rows in place and save them through db.Connection. New rows for split or leftover amounts
 * take their ids from db.GetNextId and are inserted with an explicit id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.LISSY.Settings;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static class Ertrag2AnmeldExtensions
    {
        /// <summary>
        /// INFO text given to the leftover row that SplitFeeChecked creates, unless the caller
        /// passes another text.
        /// </summary>
        private const string DefaultCompPaymentInfo = "Restbetrag";

        /// <summary>
        /// Safe to call on null, which gives false.
        /// </summary>
        public static bool IsRate(this IErtrag ertrag)
        {
            return ertrag != null && ertrag.TYP == "R";
        }

        /// <summary>
        /// SDATUM is not checked here, so a row with a cancel date but a different payment form
        /// still counts as outstanding; Gegenbuchen therefore also filters with !IsCancelled.
        /// </summary>
        public static bool IsOutstanding(this ERTRAG2ANMELD e2a)
        {
            return !e2a.IsPayed() && (e2a.ZAHLFORM != "Storno");
        }

        /// <summary>
        /// With allowRefund, a "Storno" row whose SDATUM is empty still qualifies. Rows whose total
        /// is exactly zero never qualify, but negative totals do.
        /// </summary>
        public static bool PayableWithCredits(this ERTRAG2ANMELD e2a, bool allowRefund = false)
        {
            return !e2a.IsPayed() && ((allowRefund && !e2a.SDATUM.HasValue) || !e2a.IsCancelled()) &&
                   e2a.ComputeTotal() != 0;
        }

        /// <summary>
        /// Either date is enough, so a row that was exported but never given a payment date still
        /// counts as paid.
        /// </summary>
        public static bool IsPayed(this ERTRAG2ANMELD e2a)
        {
            return e2a.ADATUM.HasValue ||
                   e2a.EXPORT_DATUM.HasValue;
        }

        public static bool IsCancelled(this ERTRAG2ANMELD e2a)
        {
            return e2a.SDATUM.HasValue || e2a.ZAHLFORM == "Storno";
        }

        /// <summary>
        /// Unlike ComputeTotal, this rounds the product with Round(2) and does not accept a null
        /// row. Both methods give zero when PREIS or EBAS is missing.
        /// </summary>
        public static decimal Summe(this ERTRAG2ANMELD e2a)
        {
            return e2a.PREIS.HasValue && e2a.EBAS.HasValue ? (e2a.PREIS.Value * e2a.EBAS.Value).Round(2) : decimal.Zero;
        }

        /// <summary>
        /// A blank or whitespace-only NUMMER does not count as an invoice.
        /// </summary>
        public static bool InvoiceCreated(this ERTRAG2ANMELD e2a)
        {
            return e2a.RDATUM.HasValue || !string.IsNullOrWhiteSpace(e2a.NUMMER);
        }

        public static decimal ComputeTotal(this ERTRAG2ANMELD e2a)
        {
            return e2a?.PREIS != null && e2a.EBAS != null ? e2a.EBAS.Value * e2a.PREIS.Value : decimal.Zero;
        }

        /// <summary>
        /// The rate must be strictly between 0 and 100 and ERMGRUPPE must be set; excluding 100
        /// keeps the divisor below from being zero.
        /// </summary>
        public static bool HasRelativeDiscount(this ERTRAG2ANMELD e2a, out decimal originalFee)
        {
            var maxRelDiscount = 100;

            if (!string.IsNullOrEmpty(e2a.ERMGRUPPE) && (e2a.ERMSATZ > decimal.Zero) &&
                (e2a.ERMSATZ < maxRelDiscount))
            {
                // Works back to the price before the discount: a total of 80 with ERMSATZ 20 gives
                // 100*80/80 = 100.
                originalFee = (100M * e2a.ComputeTotal()) / (100M - e2a.ERMSATZ.GetValueOrDefault());
                return true;
            }

            // With no usable relative discount, the "original" fee is just the current unrounded
            // total.
            originalFee = e2a.ComputeTotal();
            return false;
        }

        public static List<Ertrag2AnmeldDetails> GetAllAttendeeFees(this IOrmLiteDbContext db, int courseId)
        {
            // Gets every fee row of every registration in the course, ordered by registration id.
            var fees = db.Connection.Select<ERTRAG2ANMELD>(db.Connection.From<ERTRAG2ANMELD>()
                .Join<ANMELDUNG>((e2a, anm) => e2a.ANMELD_ID == anm.Id)
                .Where<ANMELDUNG>(anm => anm.KURS_ID == courseId)
                .OrderBy(anm => anm.ANMELD_ID));

            // The ERTRAG rows are loaded in one query by id. A fee whose ERTRAG is not found gets
            // a null Ertrag in its result entry instead of being dropped.
            var ertragDic = db.Connection.SelectByIds<ERTRAG>(fees.Select(x => x.ERTRAG_ID).ToArray())
                .ToSafeDictionary(x => x.Id);
            return fees.Select(e2a => !ertragDic.TryGetValue(e2a.ERTRAG_ID, out var ertrag) ? new Ertrag2AnmeldDetails(e2a, null) :
                new Ertrag2AnmeldDetails(e2a, ertrag)).ToList();
        }

        public static List<Ertrag2AnmeldDetails> GetErtrag2AnmeldDetails(this IOrmLiteDbContext db, int anmId,
            bool includeAnmeldung = false)
        {
            // Because of the inner join, fee rows without a matching ERTRAG are left out, unlike
            // in GetAllAttendeeFees.
            var e2aSqlExp = db.Connection.From<ERTRAG2ANMELD>()
                .Join<ERTRAG>((e2a, e) => e2a.ERTRAG_ID == e.Id)
                .Where(e2a => e2a.ANMELD_ID == anmId);
            // This join only narrows the result to fees whose registration row exists; no
            // ANMELDUNG columns are returned.
            if (includeAnmeldung)
                e2aSqlExp = e2aSqlExp.Join<ANMELDUNG>((e2a, anm) => e2a.ANMELD_ID == anm.Id);

            // The same joined query runs twice, once mapped to the fee columns and once to the
            // ERTRAG columns. The two lists are paired by position below.
            var cols = db.Connection.Select<ERTRAG2ANMELD>(e2aSqlExp);
            var ertraege = db.Connection.Select<ERTRAG>(e2aSqlExp);
            var results = new List<Ertrag2AnmeldDetails>();
            for (var i = 0; i < cols.Count; i++)
            {
                results.Add(new Ertrag2AnmeldDetails(cols[i], ertraege[i]));
            }

            return results;
        }

        public static Ertrag2AnmeldDetails GetErtrag2AnmeldDetails(this IOrmLiteDbContext db, int e2aId)
        {
            var e2aSqlExp = db.Connection.From<ERTRAG2ANMELD>()
                .Join<ERTRAG>((e2a, e) => e2a.ERTRAG_ID == e.Id)
                .Where(e2a => e2a.Id == e2aId);
            var cols = db.Connection.Select<ERTRAG2ANMELD>(e2aSqlExp);
            var ertraege = db.Connection.Select<ERTRAG>(e2aSqlExp);

            // Returns null when no joined row matches the id.
            return cols.Count > 0 && ertraege.Count > 0 ? new Ertrag2AnmeldDetails(cols[0], ertraege[0]) : null;
        }

        /// <summary>
        /// The debitor string picks the source table: "Teilnehmer", "Dozent" or "Firma", each only
        /// with a positive id. Columns are mapped onto FibuInfos by name.
        /// </summary>
        public static FibuInfos GetFibuInfos(this IOrmLiteDbContext db, int kursId, string debitor, int teilnOrDozentId,
            int firmaId)
        {
            FibuInfos fibuInfos = null;
            if (debitor == "Teilnehmer" && teilnOrDozentId > 0)
            {
                fibuInfos = db.Connection
                    .Select<FibuInfos>(db.Connection.From<TEILNEHMER>().Where(t => t.Id == teilnOrDozentId))
                    .FirstOrDefault();
            }
            else if (debitor == "Dozent" && teilnOrDozentId > 0)
            {
                fibuInfos = db.Connection
                    .Select<FibuInfos>(db.Connection.From<DOZENTEN>().Where(d => d.Id == teilnOrDozentId))
                    .FirstOrDefault();
            }
            else if (debitor == "Firma" && firmaId > 0)
            {
                fibuInfos = db.Connection.Select<FibuInfos>(db.Connection.From<FIRMA>().Where(f => f.Id == firmaId))
                    .FirstOrDefault();
            }

            if (fibuInfos != null && !fibuInfos.IsEmpty()) return fibuInfos;
            // Fallback when the debitor has no data: the course's cost centre and account fields.
            if (kursId > 0)
            {
                var crs = db.Connection.Select<KURS>(k => k.Id == kursId).FirstOrDefault();
                // Lecturers use the course's _K fields; every other debitor, including unknown
                // strings, uses the _E fields.
                if (debitor == "Dozent")
                {
                    fibuInfos = new FibuInfos {KST = crs.KST_K, KT = crs.KT_K};
                }
                else
                {
                    fibuInfos = new FibuInfos {KST = crs.KST_E, KT = crs.KT_E};
                }

                if (fibuInfos != null && !fibuInfos.IsEmpty()) return fibuInfos;
            }

            return null;
        }

        #region SEPA

        /// <summary>
        /// Dates come from SEPADaten for the due date. Only values that are present get copied, so
        /// an existing SEPA date stays when the helper gives none for it. Without a due date, every
        /// SEPA field is cleared.
        /// </summary>
        public static void ComputeSepaDates(this ERTRAG2ANMELD e2a, IOrmLiteDbContext db)
        {
            if (e2a.DATUM.HasValue)
            {
                var sepaDates = e2a.DATUM.Value.SEPADaten(db);
                if (sepaDates.Prenotification.HasValue)
                    e2a.SEPA_PRENOT = sepaDates.Prenotification.Value;
                if (sepaDates.Abgabe.HasValue)
                    e2a.SEPA_ABGABE = sepaDates.Abgabe.Value;
                if (sepaDates.Ausfuehrung.HasValue)
                    e2a.SEPA_AUSFUEHRUNG = sepaDates.Ausfuehrung.Value;
                e2a.SEPA_PRENOT_PRINTDAT = null;
                return;
            }

            e2a.ClearSepaDates();
        }

        /// <summary>
        /// Uses the global SEPA settings (loaded with -1, -1) as lead times. The .Value calls throw
        /// if either lead-time setting is empty.
        /// </summary>
        public static void ComputeSepaDates(this IOrmLiteDbContext db, ERTRAG2ANMELD e2a)
        {
            var s = new SEPASettings();
            s.Load(db.Connection, -1, -1);
            e2a.ComputeSepaDates(s.PrenotificationVorlauftage.Value, s.Bankabgabe_Vorlauftage.Value, s.Buchungstage);
        }

        /// <summary>
        /// Unlike the overload above, this throws when DATUM is empty, works from today's date,
        /// writes all three dates even when null, and leaves SEPA_PRENOT_PRINTDAT alone.
        /// </summary>
        public static void ComputeSepaDates(this ERTRAG2ANMELD e2a, int vorlaufPrenot, int vorlaufBank,
            List<int> buchungsTage = null)
        {
            if (!e2a.DATUM.HasValue)
            {
                throw new InvalidOperationException("Fälligkeitsdatum ist leer!");
            }

            var sepaDates = SepaExtensions.CalcSepa(e2a.DATUM.Value, vorlaufPrenot, vorlaufBank, DateTime.Today,
                buchungsTage);
            e2a.SEPA_AUSFUEHRUNG = sepaDates.Ausfuehrung;
            e2a.SEPA_ABGABE = sepaDates.Abgabe;
            e2a.SEPA_PRENOT = sepaDates.Prenotification;
        }

        public static void ClearSepaDates(this ERTRAG2ANMELD e2a)
        {
            e2a.SEPA_PRENOT = null;
            e2a.SEPA_ABGABE = null;
            e2a.SEPA_AUSFUEHRUNG = null;
            e2a.SEPA_PRENOT_PRINTDAT = null;
        }

        #endregion

        /// <summary>
        /// After this, IsPayed and InvoiceCreated are false. IsCancelled stays true if ZAHLFORM is
        /// "Storno". The info text is cut to 50 characters.
        /// </summary>
        public static void ClearPayment(this ERTRAG2ANMELD e2a, string info = null)
        {
            e2a.ADATUM = null;
            e2a.SDATUM = null;
            e2a.EXPORT_DATUM = null;
            e2a.RDATUM = null;
            e2a.NUMMER = null;
            e2a.INFO = StringHelper.Truncate(info, 50, false);
        }

        /// <summary>
        /// Sets restBetrag against the registration's outstanding, uncancelled fees, in due-date
        /// then id order or in customOrderBy order. Returns the part of restBetrag that was not
        /// used.
        /// </summary>
        public static decimal Gegenbuchen(this IOrmLiteDbContext db, int anmeldId, decimal restBetrag, int kontoId,
            int rechnungId,
            Action<ERTRAG2ANMELD> preProcessor = null, Func<ERTRAG2ANMELD, int> customOrderBy = null)
        {
            const int ebas = 1;
            var e2aQuery = db.Connection.From<ERTRAG2ANMELD>()
                .Where(e2a => e2a.ANMELD_ID == anmeldId)
                .OrderBy("datum, ertrag2anmeld_id");

            var cols = db.Connection.Select<ERTRAG2ANMELD>(e2aQuery);
            if (customOrderBy != null)
            {
                cols = cols
                    .Where(x => x.IsOutstanding() && !x.IsCancelled())
                    .OrderBy(customOrderBy).ToList();
            }
            else
            {
                cols = cols
                    .Where(x => x.IsOutstanding() && !x.IsCancelled())
                    .ToList();
            }

            var debitSum = cols
                .Sum(x => x.ComputeTotal());
            // A sign mismatch, including a zero debit sum against a nonzero amount, changes
            // nothing and returns the whole amount.
            if (Math.Sign(debitSum) != Math.Sign(restBetrag)) return restBetrag;
            // The whole debit fits: rows 30 and 20 against 70 are all marked as paid today, and 20
            // is returned.
            if (Math.Abs(debitSum) <= Math.Abs(restBetrag))
            {
                foreach (var e2a in cols)
                {
                    if (e2a.KONTO_ID == null || e2a.KONTO_ID == 0) e2a.KONTO_ID = kontoId;
                    if (e2a.RECHNUNG_ID == null || e2a.RECHNUNG_ID == 0) e2a.RECHNUNG_ID = rechnungId;
                    e2a.ADATUM = DateTime.Today;
                    e2a.STORNO = "J";
                    e2a.INFO = "gegengebucht";
                    preProcessor?.Invoke(e2a);
                    db.Connection.Update(e2a);
                }

                return restBetrag - debitSum;
            }

            // Multiplying by this sign lets the comparison below work for negative (credit)
            // amounts as well.
            var restSigned = Math.Sign(restBetrag);
            foreach (var debit in cols)
            {
                // Unrounded amount, the same as ComputeTotal.
                var betrag = debit.EBAS.GetValueOrDefault() * debit.PREIS.GetValueOrDefault();
                if (debit.KONTO_ID == null || debit.KONTO_ID == 0) debit.KONTO_ID = kontoId;
                if (debit.RECHNUNG_ID == null || debit.RECHNUNG_ID == 0) debit.RECHNUNG_ID = rechnungId;
                debit.ADATUM = DateTime.Today;
                debit.STORNO = "J";
                // Appends to any existing info and cuts the result to 50 characters, where the
                // fully-covered branch above overwrites it.
                debit.INFO = debit.INFO.IsNullOrEmpty()
                    ? "gegengebucht"
                    : StringHelper.Truncate(debit.INFO + ", gegengebucht", 50, true);
                preProcessor?.Invoke(debit);
                // The row is larger than what is left, so it gets split. Rows 30 and 40 against
                // 50: the first is paid and 20 remains; the second becomes a paid row of 20 plus a
                // new open row of 20, and the method returns 0.
                if ((restSigned * betrag) > (restSigned * restBetrag))
                {
                    debit.AUTO = "N";
                    debit.EBAS = ebas;
                    debit.PREIS = restBetrag;
                    db.Connection.Update(debit);

                    // The same object is reused for the new open row. Its old values are first
                    // saved by the Update above, then it gets a new id and the leftover amount.
                    debit.EBAS = ebas;
                    debit.PREIS = betrag - restBetrag;
                    debit.Id = db.GetNextId(1);
                    debit.ClearPayment("Restbetrag nach Gegenbuchen");
                    // ClearPayment has just reset ADATUM and EXPORT_DATUM, so in practice this
                    // depends on direct debit plus a due date.
                    if (debit.ZAHLFORM == "Abbuchung" && debit.DATUM.HasValue &&
                        Nullable.Compare(debit.ADATUM, null) == 0 &&
                        Nullable.Compare(debit.EXPORT_DATUM, null) == 0)
                    {
                        // This overload uses the global SEPA settings, not SEPADaten as
                        // ComputeOrClearSepaDates does.
                        db.ComputeSepaDates(debit);
                    }
                    else
                    {
                        debit.ClearSepaDates();
                    }

                    db.Connection.Insert(debit, false);
                    return 0;
                }

                restBetrag -= betrag;
                db.Connection.Update(debit);
                // The amount matched the rows exactly, so the rest of the rows stay untouched.
                if (restBetrag == 0) return 0;
            }

            return restBetrag;
        }

        public static ERTRAG2ANMELD SplitFeeChecked(this IOrmLiteDbContext db, ERTRAG2ANMELD e2a, decimal newTotal,
            string compPaymentinfo = DefaultCompPaymentInfo)
        {
            // Only the upper bound is checked, so a zero or negative newTotal passes through.
            if (newTotal >= e2a.Summe()) throw new ArgumentException("New total must be smaller than old one.", nameof(newTotal));

            return db.SplitFee(e2a, newTotal, compPaymentinfo);
        }

        /// <summary>
        /// Turns the row into one unit at newTotal and inserts a clone for the difference. For
        /// example, Summe 120 with newTotal 80 gives 1×80 and a new row of 1×40.
        /// </summary>
        private static ERTRAG2ANMELD SplitFee(this IOrmLiteDbContext db, ERTRAG2ANMELD e2a, decimal newTotal,
            string compPaymentInfo = DefaultCompPaymentInfo)
        {
            const int ebas = 1;
            var oldTotal = e2a.Summe();
            e2a.AUTO = "N";
            e2a.EBAS = ebas;
            e2a.PREIS = newTotal;
            db.Connection.Update(e2a);
            // The clone is taken after the update, so it also has AUTO "N". It keeps ZAHLFORM,
            // DATUM and the other fields of the original.
            var compensationFee = e2a.Clone() as ERTRAG2ANMELD;
            compensationFee.EBAS = ebas;
            compensationFee.PREIS = oldTotal - newTotal;
            // Links the new row back to the reduced row and marks it as a counter entry.
            compensationFee.AUSGLEICH_ID = e2a.Id;
            compensationFee.AUSGLEICH_TYP = "GEGEN";
            compensationFee.Id = db.GetNextId(1);
            compensationFee.ClearPayment(compPaymentInfo);
            ComputeOrClearSepaDates(db, compensationFee);
            db.Connection.Insert(compensationFee, false);
            return compensationFee;
        }

        /// <summary>
        /// Direct-debit rows with a due date that are neither paid nor exported get dates from
        /// SEPADaten; all others lose their SEPA dates.
        /// </summary>
        private static void ComputeOrClearSepaDates(IOrmLiteDbContext db, ERTRAG2ANMELD compensationFee)
        {
            if (compensationFee.ZAHLFORM == "Abbuchung")
            {
                if (compensationFee.DATUM.HasValue &&
                  Nullable.Compare(compensationFee.ADATUM, null) == 0 &&
                  Nullable.Compare(compensationFee.EXPORT_DATUM, null) == 0)
                {
                    compensationFee.ComputeSepaDates(db);
                    return;
                }

            }

            compensationFee.ClearSepaDates();
        }

        /// <summary>
        /// Posts the fee as a booking. FIRMA_ID and KONTO_ID must be set, because .Value throws
        /// otherwise.
        /// </summary>
        public static BUCH2ANMELD Verbuche(this IOrmLiteDbContext db, ERTRAG2ANMELD e2a, ANMELDUNG anm,
            string e2aInfo = "Verbuchung", bool fibuExport = false, string b2AInfo = null)
        {
            var b2a = new BUCH2ANMELD
            {
                Id = db.GetNextId(1),
                ANMELD_ID = e2a.ANMELD_ID,
                TEIL_ID = anm.TEILN_ID,
                FIRMA_ID = e2a.FIRMA_ID.Value,
                KONTO_ID = e2a.KONTO_ID.Value,
                DATUM = DateTime.Now,
                ZAHLFORM = e2a.ZAHLFORM,
                BETRAG = e2a.EBAS * e2a.PREIS,
                INFO = b2AInfo,
                BDATUM = DateTime.Now,
                STATUS = "Zugeordnet",
                SK = e2a.SK,
                KST = e2a.KST,
                KT = e2a.KT
            };

            // When exporting, the booking and the fee get the same export timestamp.
            if (fibuExport)
            {
                b2a.EXPORT_DATUM = DateTime.Now;
            }

            db.Connection.Insert(b2a, false);
            e2a.ADATUM = DateTime.Now;
            e2a.INFO = e2aInfo;
            if (fibuExport)
            {
                e2a.EXPORT_DATUM = b2a.EXPORT_DATUM;
            }

            db.Connection.Update(e2a);

            // Adding to a null IST would leave it null, so the first amount is assigned instead.
            if (anm.IST != null)
            {
                anm.IST += b2a.BETRAG;
            }
            else
            {
                anm.IST = b2a.BETRAG;
            }

            // A missing SOLL counts as zero.
            anm.REST = anm.SOLL.GetValueOrDefault() - anm.IST;

            db.Connection.Update(anm);

            // Direct-debit payments with a known account extend that account's SEPA mandate.
            if (e2a.ZAHLFORM == "Abbuchung" && e2a.KONTO_ID.GetValueOrDefault(0) > 0)
            {
                db.ExtendSepaMandate(e2a.KONTO_ID.GetValueOrDefault(0));
            }

            return b2a;
        }

        /// <summary>
        /// Works like GetFibuInfos but with raw SQL. Participant data comes from teilnehmer_data. A
        /// "Teilnehmer" with no positive id falls back to the company row.
        /// </summary>
        public static FibuInfos GetAccountingDetails(this IOrmLiteDbContext db, int kursId, string debitor, int teilnId,
            int firmaId)
        {
            FibuInfos fibuInfos = null;
            if (debitor == "Teilnehmer" && teilnId > 0)
            {
                fibuInfos = db.Connection.Single<FibuInfos>(
                    "SELECT KST,KT FROM teilnehmer_data WHERE teiln_id = @tid", new {tid = teilnId});
            }
            else if ((debitor == "Firma" || debitor == "Teilnehmer") && firmaId > 0)
            {
                fibuInfos = db.Connection.Single<FibuInfos>("SELECT KST,KT FROM firma WHERE firma_id = @fid",
                    new {fid = firmaId});
            }

            if (fibuInfos != null && !fibuInfos.IsEmpty()) return fibuInfos;
            if (kursId > 0)
            {
                // The course fallback always uses the _E fields, whatever the debitor. SK is never
                // selected, so it stays null.
                fibuInfos = db.Connection.Single<FibuInfos>("SELECT KST_E AS KST,KT_E AS KT FROM kurs WHERE kurs_id = @kid",
                    new {kid = kursId});
                if (fibuInfos != null && !fibuInfos.IsEmpty()) return fibuInfos;
            }

            return null;
        }

        /// <summary>
        /// Cost centre (KST), account (KT) and SK, read by column name.
        /// </summary>
        public class FibuInfos
        {
            public string KST { get; set; }
            public string KT { get; set; }
            public string SK { get; set; }

            public bool IsEmpty()
            {
                // Counts as empty only if all three values are null or empty.
                return string.IsNullOrEmpty(KST) && string.IsNullOrEmpty(KT) && string.IsNullOrEmpty(SK);
            }
        }

        /// <summary>
        /// Pairs a fee row with its ERTRAG. Ertrag can be null for results from GetAllAttendeeFees.
        /// </summary>
        public class Ertrag2AnmeldDetails
        {
            public ERTRAG2ANMELD Ertrag2Anmeld { get; }
            public ERTRAG Ertrag { get; }

            public Ertrag2AnmeldDetails(ERTRAG2ANMELD e2a, ERTRAG e)
            {
                this.Ertrag2Anmeld = e2a;
                this.Ertrag = e;
            }
        }
    }
}
