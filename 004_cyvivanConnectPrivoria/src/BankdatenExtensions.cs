/*
 * Extension methods for bank-account records (STAMMBV) and the database checks around them. They
 * match a stored record to an incoming BankAccount, derive a SEPA mandate expiry from the latest
 * transfer in zahl_ein, and decide whether a main bank account may be replaced.
 * CanReplaceBankAccount first calls NotExpired and then MainBankAccountHasOpenFees, stopping at
 * the first failure. GetMatchingBankdataRecord relies on IsSame for its comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using static cyvivan.Connect.ServiceInterface.DbExtensions;

namespace cyvivan.Connect.Privoria
{
    public static class BankdatenExtensions
    {
        /// <summary>
        /// In the shown code, this logger is used only by the warning in GetMandateExpiry.
        /// </summary>
        private static ILog s_log = LogManager.GetLogger(typeof(BankdatenExtensions));

        /// <summary>
        /// Get matching bankdata record.
        /// </summary>
        public static STAMMBV GetMatchingBankdataRecord(this IEnumerable<STAMMBV> bankdataList, BankAccount account)
        {
            // Returns the first record that IsSame accepts, so list order decides between several
            // matches. Returns null when nothing matches or the list is empty.
            return bankdataList.FirstOrDefault(x => x.IsSame(account));
        }

        /// <summary>
        /// Gets mandate expiry.
        /// </summary>
        public static DateTime? GetMandateExpiry(this IOrmLiteDbContext dbContext, int accountHolder, string iban, DateTime? mandateCreationDate = null)
        {
            try
            {
                var param = dbContext.GetParamPrefix();
                // The parameter prefix and the NULL-replacement function are chosen per dialect,
                // so one SQL text runs on Oracle and on the other databases.
                var nvl = dbContext.IsOracle() ? "NVL" : "ISNULL";
                var sql = $"select MAX(xfer_datum) as ls_datum FROM zahl_ein WHERE iban={param}iban AND perstyp='T' AND (persnr={param}nr OR {nvl}(abw_tnr,-1)={param}nr)";
                // MAX over zero matching rows yields NULL, so an IBAN with no transfers gives a
                // null last usage.
                var lastBankAccountUsage = dbContext.Connection.Scalar<DateTime?>(sql, new { iban = iban, nr = accountHolder });
                // Passes the creation date and the last usage to DateTimeExtensions.Max, then
                // hands the result to ComputeSepaMandateExpiry.
                return DateTimeExtensions.Max(mandateCreationDate, lastBankAccountUsage).ComputeSepaMandateExpiry();
            }
            catch (Exception e)
            {
                s_log.Warn("Could not determine last usage of bank account", e);
                // If the query fails for any reason, only the mandate creation date is used.
                // Without a creation date the result is null.
                return mandateCreationDate == null ? null : (DateTime?)((DateTime)mandateCreationDate).ComputeSepaMandateExpiry();
            }
        }

        /// <summary>
        /// Fails when the account is not yet expired, which is checked first, or when it still has
        /// open fees. Requires bankAccount.nr to have a value, because .Value is read.
        /// </summary>
        public static ValidationResult CanReplaceBankAccount(this IOrmLiteDbContext dbContext, STAMMBV bankAccount, string debitPaymentShortCode)
        {
            if (bankAccount.NotExpired())
            {
                return new ValidationResult(false, $"Main bank not set because '{nameof(BankHandlingMode)}' is set to '{BankHandlingMode.OverwriteMain}' and the current mainbank is not expired");
            }
            if (dbContext.MainBankAccountHasOpenFees(bankAccount.id, bankAccount.nr.Value, debitPaymentShortCode))
            {
                return new ValidationResult(false, $"Main bank not set because '{nameof(BankHandlingMode)}' is set to '{BankHandlingMode.OverwriteMain}' and the current mainbank is still in use despite its expiration");
            }
            return new ValidationResult(true);
        }

        public static bool MainBankAccountHasOpenFees(this IOrmLiteDbContext dbContext, int bankId, int localPersonId, string debitPaymentShortCode)
        {
            // Builds an existence query over BELEGUNG. The filters added below are combined with
            // AND.
            var q = dbContext.Connection.From<BELEGUNG>();
            // On V5 only rows joined to a ZAHLUNG for this bank and person count. Otherwise only
            // rows without an IBAN count.
            if (dbContext.State.IsPrivoriaV5())
            {
                /*
                 * This one should really be a LEFT join but for some reason the SqlServer OrmLite implementation then cannot translate the lambda b to its properties BELEGID, ZPF, bankid
                 * For postgres it creates a weird SQL expression where POSTEN.ZPF AND POSTEN.BANKID get joined via OR which is definitely wrong and as such we need to wrap this expression in brackets, it seems
                 * if we opt for left join
                 * For Oracle (at least version 14) the same wrong OR-expression will be created, nice :(
                 */
                q.Join<ZAHLUNG>((b, z) => b.Id == z.BELEGID && z.zpf == localPersonId && z.bankid == bankId);
            }
            else
            {
                // "If we don't have v5, this will do"
                q.And(b => b.IBAN == null || b.IBAN == "");
            }
            // With no debit code, a null payment method also counts, besides "L".
            if (debitPaymentShortCode.IsNullOrEmpty())
            {
                q.And(b => b.ZAHLART == null || b.ZAHLART == debitPaymentShortCode || b.ZAHLART == "L");
            }
            else
            {
                q.And(b => b.ZAHLART == debitPaymentShortCode || b.ZAHLART == "L");
            }
            // The result is true only if some such row belongs to this person and still has a
            // positive open amount.
            q.And(b => b.TNR == localPersonId && b.BET_OFFEN > 0);
            return dbContext.Connection.Exists(q);
        }

        /// <summary>
        /// Checks in three tiers. A matching Id returns true when b.Id converts to a positive
        /// number. If both IBANs are present, the case-insensitive IBAN comparison alone decides.
        /// Otherwise account number and bank code must be non-empty on both sides and equal.
        /// Example: different ids but equal IBANs returns true.
        /// </summary>
        public static bool IsSame(this STAMMBV stammbv, BankAccount b)
        {
            if (stammbv is null || b is null) return false;

            if (b.Id.ToInt() > 0)
            {
                if (b.Id == stammbv.id.ToString())
                    return true;
            }
            if (!stammbv.iban.IsNullOrEmpty() && !b.Iban.IsNullOrEmpty())
            {
                return stammbv.iban.EqualsIgnoreCase(b.Iban);
            }
            return
                !stammbv.konto.IsNullOrEmpty() && !stammbv.blz.IsNullOrEmpty() &&
                !b.AccountNumber.IsNullOrEmpty() && !b.BankCode.IsNullOrEmpty() &&
                stammbv.konto.EqualsIgnoreCase(b.AccountNumber) && stammbv.blz.EqualsIgnoreCase(b.BankCode)
            ;
        }

        public static bool IsEmpty(this STAMMBV stammbv)
        {
            // A null record counts as empty.
            if (stammbv is null) return true;

            return string.IsNullOrEmpty(stammbv.iban) && string.IsNullOrEmpty(stammbv.konto) && string.IsNullOrEmpty(stammbv.blz);
        }

        /// <summary>
        /// A missing ls_bis, or one equal to Constants.MINDATE, means the account never expires.
        /// Otherwise it stays valid while ls_bis is at or after the current local time.
        /// </summary>
        public static bool NotExpired(this STAMMBV s) => (!s.ls_bis.HasValue || s.ls_bis.Value == Constants.MINDATE) ? true : s.ls_bis.Value >= DateTime.Now;

        public static int GetNextSortIndex(this List<STAMMBV> stammbv)
        {
            // A null or empty list gives 1. Otherwise the result is the count plus one, so three
            // entries give 4.
            if (stammbv.IsNullOrEmpty()) return 1;
            return stammbv.Count + 1;
        }
    }
}
