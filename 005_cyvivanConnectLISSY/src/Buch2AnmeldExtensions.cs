/*
 * Manages each participant's credit (Guthaben) and coupon (Gutschein) balances as registrations on
 * two internal system courses, which are created on demand and found by PERIODE "#intern" plus a
 * fixed KNR. PayWithCredits first checks CanPayWithCredits. Inside one write transaction it
 * resolves the account to charge through an ICreditSource and turns each payable ERTRAG2ANMELD
 * into a BUCH2ANMELD booking on the participant's registration via PayLineItem.
 * ChargeCreditsAccount then mirrors those bookings with negated amounts onto the credit account,
 * and totals are recomputed. Balances are read back by summing REST over the internal course's
 * registrations and flipping the sign.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using static cyvivan.Connect.LISSY.Ertrag2AnmeldExtensions;

namespace cyvivan.Connect.LISSY
{
    public static class Buch2AnmeldExtensions
    {

        /// <summary>
        /// Looks up the internal credits course by PERIODE and KNR and inserts one if missing,
        /// using one new id for both Id and MODUL_ID. SingleOrDefault throws if more than one row
        /// matches, so that pair must stay unique.
        /// </summary>
        public static KURS GetOrCreateCreditsCourse(this IOrmLiteDbContext db)
        {
            var creditsCourse = db.Connection.Select<KURS>(k => k.PERIODE == "#intern" && k.KNR == "GUTHABEN_TN").SingleOrDefault();
            if (creditsCourse == null)
            {
                var id = db.GetNextId();
                creditsCourse = new KURS
                {
                    Id = id,
                    MODUL_ID = id,
                    ROWID = Guid.NewGuid(),
                    PERIODE = "#intern",
                    IS_SYSTEM = true,
                    KNR = "GUTHABEN_TN",
                    TITEL1 = "Guthaben TN",
                    ZUSATZ = "Interner Kurs. Bitte nicht manuell bearbeiten",
                    TN_MAX = null,
                    ANMELDEFORM = "Einzelanmeldung"
                };
                db.Connection.Save(creditsCourse);
            }
            return creditsCourse;
        }

        /// <summary>
        /// Same lookup-or-create as the credits course, keyed by KNR GUTSCHEINE_TN; this one leaves
        /// MODUL_ID unset.
        /// </summary>
        public static KURS GetOrCreateCouponCourse(this IOrmLiteDbContext db)
        {
            var couponCourse = db.Connection.Select(db.Connection.From<KURS>().Where(k => k.PERIODE == "#intern" && k.KNR == "GUTSCHEINE_TN")).SingleOrDefault();
            if (couponCourse == null)
            {
                couponCourse = new KURS
                {
                    Id = db.GetNextId(),
                    ROWID = Guid.NewGuid(),
                    PERIODE = "#intern",
                    IS_SYSTEM = true,
                    KNR = "GUTSCHEINE_TN",
                    TITEL1 = "Gutscheine TN",
                    ZUSATZ = "Interner Kurs. Bitte nicht manuell bearbeiten.",
                    TN_MAX = null,
                    ANMELDEFORM = "Einzelanmeldung"
                };
                db.Connection.Save(couponCourse);
            }
            return couponCourse;
        }

        /// <summary>
        /// Returns the participant's credits-account registration. KONTO_ID and RECHNUNG_ID must be
        /// set, because .Value throws InvalidOperationException on null.
        /// </summary>
        public static ANMELDUNG GetCreditsAccount(this IOrmLiteDbContext db, ANMELDUNG anm)
        {
            var teilnId = anm.TEILN_ID;
            var firmaId = anm.FIRMA_ID;
            var kontoId = anm.KONTO_ID.Value;
            var rechnungId = anm.RECHNUNG_ID.Value;

            return GetCreditsAccount(db, teilnId, firmaId, kontoId, rechnungId);
        }

        private static ANMELDUNG GetCreditsAccount(this IOrmLiteDbContext db, int teilnId, int firmaId = 0, int kontoId = 0, int rechnungId = 0)
        {
            var creditsCourse = GetOrCreateCreditsCourse(db);
            return GetCreditsAccount(db, teilnId, firmaId, kontoId, rechnungId, creditsCourse);
        }

        /// <summary>
        /// A participant has at most one registration on the credits course, found by course and
        /// participant only, so firmaId, kontoId and rechnungId matter only when a new one is
        /// created.
        /// </summary>
        private static ANMELDUNG GetCreditsAccount(IOrmLiteDbContext db, int teilnId, int firmaId, int kontoId, int rechnungId, KURS k)
        {
            var anm = db.Connection.Select<ANMELDUNG>(a => a.KURS_ID == k.Id && a.TEILN_ID == teilnId).SingleOrDefault();
            if (anm == null)
            {
                var t = db.Connection.Select(db.Connection.From<TEILNEHMER>().Where(tn => tn.Id == teilnId)).SingleOrDefault();
                var da = db.GetAdresse(t);
                // The participant's main or first bank account wins; the passed kontoId is used
                // only when no account is returned.
                var bka = db.GetMainOrFirstBankAccount(da).Konto;

                // The account starts with zero SOLL, IST and REST; its balance comes from bookings
                // added later, such as those from ChargeCreditsAccount.
                anm = new ANMELDUNG
                {
                    Id = db.GetNextId(),
                    KURS_ID = k.Id,
                    TEILN_ID = teilnId,
                    FIRMA_ID = firmaId,
                    STATUS = "Angemeldet",
                    DATUM = DateTime.Now,
                    SPERRE = "J",

                    SOLL = 0,
                    IST = 0,
                    REST = 0,

                    ZAHLFORM = "Guthaben",
                    KONTO_ID = bka?.Id ?? kontoId,
                    DEBITOR = "Teilnehmer",
                    RECHNUNG = "Teilnehmer",
                    RECHNUNG_ID = rechnungId,
                    FELD19 = "N",
                    FELD20 = "N",
                    ROWID = Guid.NewGuid()
                };

                using (var ts = db.BeginTransaction(DbTransactionScope.Write))
                {
                    db.Connection.Save(anm);
                    ts.Commit();
                }
            }
            return anm;
        }

        public static decimal GetCouponsTotal(this IOrmLiteDbContext db, int teilnId)
        {
            return GetCouponsTotal<ANMELDUNG>(db, anm => anm.TEILN_ID == teilnId);
        }

        /// <summary>
        /// Sums REST over the coupon-course registrations that match the optional filter and
        /// negates the result, so REST values -50 and -20 give 70. Without a filter the total spans
        /// every participant.
        /// </summary>
        public static decimal GetCouponsTotal<Target>(this IOrmLiteDbContext db, Expression<Func<Target, bool>> additionalSqlFilter = null)
        {
            var sql = db.Connection.From<ANMELDUNG>()
                .Join<KURS>((anm, k) => anm.KURS_ID == k.Id)
                .Where<KURS>(k => k.PERIODE == "#intern" && k.KNR == "GUTSCHEINE_TN");

            if (additionalSqlFilter != null)
            {
                sql.And(additionalSqlFilter);
            }

            var result = db.Connection.Select(sql).Sum(anm => anm.REST) ?? 0;
            return result * -1;
        }

        public static decimal GetCreditsTotal(this IOrmLiteDbContext db, int teilnId)
        {
            return GetCreditsTotal<ANMELDUNG>(db, anm => anm.TEILN_ID == teilnId);
        }

        /// <summary>
        /// Same computation as GetCouponsTotal, over the credits course GUTHABEN_TN.
        /// </summary>
        public static decimal GetCreditsTotal<Target>(this IOrmLiteDbContext db, Expression<Func<Target, bool>> additionalSqlFilter = null)
        {
            var sql = db.Connection.From<ANMELDUNG>()
                .Join<KURS>((anm, k) => anm.KURS_ID == k.Id)
                .Where<KURS>(k => k.PERIODE == "#intern" && k.KNR == "GUTHABEN_TN");

            if (additionalSqlFilter != null)
            {
                sql.And(additionalSqlFilter);
            }

            var result = db.Connection.Select(sql).Sum(anm => anm.REST) ?? 0;
            return result * -1;
        }

        /// <summary>
        /// Rejects company debtors outright and, when the setting is enabled, registrations with a
        /// differing bank account holder.
        /// </summary>
        public static ValidationResult CanPayWithCredits(this IOrmLiteDbContext db, ANMELDUNG anm)
        {
            // The setting counts as enabled when no CONF2LOG row exists; any stored value other
            // than the exact string "True" disables the account-holder check.
            var altCreditsBehaviour = (db.Connection.Select<CONF2LOG>(c2l => c2l.CONFID == Constants.Config.Finanzen.GuthabenAbwKToInh).FirstOrDefault()?.VALUE ?? "True") == "True";

            if (anm.DEBITOR == "Firma")
            {
                return new ValidationResult(false, "Die Guthaben- und Gutscheinfunktionen können für Firmen nicht genutzt werden.");
            }
            
            if (altCreditsBehaviour && db.HasAlternativeBankAccountHolder(anm))
            {
                return new ValidationResult(false, "Die Guthaben- und Gutscheinfunktionen können bei abweichenden Konto-Inhabern nicht genutzt werden.");
            }

            return ValidationResult.ValidResult;
        }

        public static void PayWithCredits(this IOrmLiteDbContext db, ANMELDUNG anm, string courseDescription, params Ertrag2AnmeldDetails[] e2aInfos)
        {
            PayWithCredits(db, anm, courseDescription, new CreditSource() , e2aInfos);
        }

        public static void PayWithCredits(this IOrmLiteDbContext db, ANMELDUNG anm, string courseDescription, ICreditSource src, params Ertrag2AnmeldDetails[] e2ainfos)
        {
            // Returns without booking or raising an error when there are no line items or the
            // check fails; callers who need the reason must call CanPayWithCredits themselves.
            if (e2ainfos.IsNullOrEmpty() || !db.CanPayWithCredits(anm).Valid)
            {
                return;
            }
            var contextId = Guid.NewGuid(); // same value for all e2a linking to the same boook	
            // Decides in PayLineItem whether the revenue description goes into HHSTELLE or into
            // INFO; like the other setting, it defaults to true.
            var useHHStelle = (db.Connection.Select<CONF2LOG>(c2l => c2l.CONFID == Constants.Config.Finanzen.DTAusHHStelle).FirstOrDefault()?.VALUE ?? "True") == "True";

            using (var ts = db.BeginTransaction(DbTransactionScope.Write))
            {
                // CreditSource finds or creates the participant's own credits account, while
                // CouponCreditSource loads a fixed registration by id.
                var creditAnm = src.GetCreditsAccount(db, anm);

                // Only items for which PayableWithCredits(true) holds are booked; ToArray makes
                // every PayLineItem insert happen before the credit account is charged.
                var transferB2as = e2ainfos
                    .Where(e2ainfo => e2ainfo.Ertrag2Anmeld.PayableWithCredits(true))
                    .Select(e2aInfo =>
                    {
                        var info = src.GetInfo(e2aInfo.Ertrag2Anmeld);
                        return db.PayLineItem(anm, e2aInfo, contextId, src.Zahlform, info, useHHStelle);
                    }).ToArray();

                // The mirrored bookings are written before the participant's registration totals
                // are recomputed; ChargeCreditsAccount recomputes the credit account's own totals.
                db.ChargeCreditsAccount(creditAnm, courseDescription, transferB2as);
                db.ComputeTotals(anm.Id, true);
                ts.Commit();
            }
        }

         /// <summary>
         /// Copies each transfer booking onto the credit account with a new id and ROWID, the
         /// amount negated, KONTO_ID set to 0 and the course text appended to INFO. A payment
         /// booking of 30 thus yields -30 on the credit account. SK, KST and KT come from the
         /// credit course's finance info where those values are non-blank, otherwise from the
         /// source booking.
         /// </summary>
         public static void ChargeCreditsAccount(this IOrmLiteDbContext dbContext, ANMELDUNG creditAnm, string courseDescription, params BUCH2ANMELD[] transferB2as)
        {
            int sign = -1;
            var fibuInfos = Ertrag2AnmeldExtensions.GetFibuInfos(dbContext, creditAnm.KURS_ID, creditAnm.DEBITOR, 0, 0);

            using (var ts = dbContext.BeginTransaction(DbTransactionScope.Write))
            {
                foreach (var cl in transferB2as)
                {
                    var c = cl.Clone();
                    c.Id = dbContext.GetNextId();
                    c.ANMELD_ID = creditAnm.Id;
                    c.ROWID = Guid.NewGuid();
                    c.INFO = (c.INFO + "; Kurs: " + courseDescription).Truncate(248);
                    c.KONTO_ID = 0;
                    c.BETRAG = c.BETRAG * sign;

                    c.SK = string.IsNullOrWhiteSpace(fibuInfos?.SK) ? cl.SK : fibuInfos.SK;
                    c.KST = string.IsNullOrWhiteSpace(fibuInfos?.KST) ? cl.KST : fibuInfos.KST;
                    c.KT = string.IsNullOrWhiteSpace(fibuInfos?.KT) ? cl.KT : fibuInfos.KT;

                    dbContext.Connection.Save(c);
                }
                ts.Commit();
            }
            dbContext.ComputeTotals(creditAnm.Id, true);
        }

        /// <summary>
        /// Stamps the ERTRAG2ANMELD with today's date, appended info, the payment form and the
        /// context id, updating only those four columns. It then inserts a BUCH2ANMELD for Summe()
        /// on the item's registration. With useHHStelle the revenue description goes to HHSTELLE
        /// (max 50 characters) and info goes to INFO; otherwise the description goes to INFO and
        /// HHSTELLE stays null.
        /// </summary>
        internal static BUCH2ANMELD PayLineItem(this IOrmLiteDbContext db, ANMELDUNG anm, Ertrag2AnmeldDetails e2aInfo, Guid contextId, string zahlform, string info = "", bool useHHStelle = true)
        {
            var e2a = e2aInfo.Ertrag2Anmeld;
            e2a.ADATUM = DateTime.Today;
            e2a.INFO = ((e2a.INFO ?? string.Empty) + info).Truncate(248);
            e2a.ZAHLFORM = zahlform;
            e2a.CONTEXT_ID = contextId;
            db.Connection.UpdateOnly(
                e2a,
                onlyFields: u => new
                {
                    u.ADATUM,
                    u.INFO,
                    u.ZAHLFORM,
                    u.CONTEXT_ID,
                },
                where: x => x.Id == e2a.Id);
            var b = new BUCH2ANMELD
            {
                Id = db.GetNextId(),
                ANMELD_ID = e2a.ANMELD_ID,
                TEIL_ID = anm.TEILN_ID,
                FIRMA_ID = anm.FIRMA_ID,
                BETRAG = e2a.Summe(),
                DATUM = DateTime.Today,
                BDATUM = DateTime.Today,
                ZAHLFORM = zahlform,
                STATUS = "Zugeordnet",
                BPERSON = "WS",
                HHSTELLE = useHHStelle ? e2aInfo.Ertrag.ERTRAG_BEZ.Truncate(50) : null,
                INFO = (useHHStelle ? info : e2aInfo.Ertrag.ERTRAG_BEZ).Truncate(248),
                SK = e2a.SK,
                KT = e2a.KT,
                KST = e2a.KST,
                KONTO_ID = e2a.KONTO_ID ?? anm.KONTO_ID.Value,
                ROWID = Guid.NewGuid(),
                CONTEXT_ID = contextId,
            };

            db.Connection.Insert(b);
            return b;
        }

        /// <summary>
        /// Default source: charges the participant's own credits account with Zahlform Guthaben.
        /// GetInfo labels a positive sum as a payment and a zero or negative sum as a credit to the
        /// account.
        /// </summary>
        public class CreditSource : ICreditSource
        {

            public CreditSource()
            {
            }

            public string Zahlform => "Guthaben";

            public ANMELDUNG GetCreditsAccount(IOrmLiteDbContext db, ANMELDUNG anm)
                => db.GetCreditsAccount(anm);

            public string GetInfo(ERTRAG2ANMELD ertrag2Anmeld)
                => ertrag2Anmeld.Summe() > 0 ? "Zahlung per Guthaben" : "Gutschrift auf Guthabenkonto";
        }

        /// <summary>
        /// Charges the registration with the stored id, ignores the passed registration, and throws
        /// InvalidOperationException if no row has that id.
        /// </summary>
        public class CouponCreditSource : ICreditSource
        {
            public CouponCreditSource(int guthabenAnmeldID)
            {
                GuthabenAnmeldID = guthabenAnmeldID;
            }

            public int GuthabenAnmeldID { get; }
            public string Zahlform => "Gutschein";

            public ANMELDUNG GetCreditsAccount(IOrmLiteDbContext db, ANMELDUNG anm)
                => db.Connection.Select<ANMELDUNG>(a => a.Id == GuthabenAnmeldID).SingleOrDefault() ?? throw new InvalidOperationException();

            public string GetInfo(ERTRAG2ANMELD ertrag2Anmeld)
                => "Zahlung per Gutschein";
        }

        /// <summary>
        /// Supplies the payment form, the account to charge and the per-item info text that
        /// PayWithCredits passes to PayLineItem.
        /// </summary>
        public interface ICreditSource
        {
            string Zahlform { get; }
            ANMELDUNG GetCreditsAccount(IOrmLiteDbContext db, ANMELDUNG anm);
            string GetInfo(ERTRAG2ANMELD ertrag2Anmeld);
        }


    }
}
