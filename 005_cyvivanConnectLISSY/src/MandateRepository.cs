using System;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// SEPA mandates of LISSY bank accounts: MANDATE holds the mandates, MANDATE_OFFEN the
    /// requested ones (a reserved reference waiting for the signed form).
    /// </summary>
    public class MandateRepository : IMandateRepository
    {
        /// <summary>True when the account has a recurring mandate that has not expired.</summary>
        public bool HasValidMandate(IOrmLiteDbContext dbContext, BankAccount bankAccount)
        {
            var mandate = dbContext.GetRecurringSepaMandate(StringHelper.ToInt(bankAccount?.Id));
            return mandate != null && (mandate.Ablaufdatum ?? DateTime.MaxValue) >= DateTime.Today;
        }

        /// <summary>
        /// Creates a mandate for the order: a direct debit on the order's account, one for the
        /// billing recipient on the recipient's main account. Returns its reference, or null
        /// when there is no account.
        /// </summary>
        public string CreateMandate(IOrmLiteDbContext dbContext, InternalOrder order, MandateType mandateType)
        {
            var konto = GetAccount(dbContext, order, mandateType);
            return konto == null ? null : dbContext.CreateMandate(konto, null).Referenz;
        }

        /// <summary>Reserves a mandate reference (MANDATE_OFFEN) for the order's account and returns it; the mail is sent with the booking mails.</summary>
        public string RequestMandate(IOrmLiteDbContext dbContext, InternalOrder order, MandateType mandateType, bool dontSendMail = false)
        {
            var konto = GetAccount(dbContext, order, mandateType);
            return konto == null ? null : dbContext.GetPendingMandate(konto.Id).Referenz;
        }

        /// <summary>Reserves a recurring mandate reference on the main account of the person.</summary>
        public string ReserveRecurringMandateId(IOrmLiteDbContext dbContext, Person accountHolder)
        {
            var adr = dbContext.Connection.SingleById<ADRESSEN>(StringHelper.ToInt(accountHolder?.PersonId.LocalId));
            var konto = adr == null ? null : dbContext.GetMainOrFirstBankAccount(adr)?.Konto;
            return konto == null ? null : dbContext.GetPendingMandate(konto.Id).Referenz;
        }

        public void ExtendExpiryDate(IOrmLiteDbContext dbContext, BankAccount bankAccount, DateTime? expiryDate = null)
        {
            dbContext.ExtendSepaMandate(StringHelper.ToInt(bankAccount?.Id), expiryDate);
        }

        /// <summary>Completes the account with its recurring mandate (reference, dates).</summary>
        public void GatherAdditionalMandateInformation(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account)
        {
            var mandate = dbContext.GetRecurringSepaMandate(StringHelper.ToInt(account?.Id));
            if (mandate == null)
                return;
            account.MandateType = MandateType.Recurring;
            account.MandateInternalId = mandate.Id.ToString();
            account.MandateId = mandate.Referenz;
            account.MandateDtOfSgntr = mandate.Ausstellungsdatum;
            account.MandateExpirationAt = mandate.Ablaufdatum;
        }

        private static Bankkonten GetAccount(IOrmLiteDbContext dbContext, InternalOrder order, MandateType mandateType)
        {
            if (mandateType == MandateType.InvoiceRecipient)
            {
                var adr = dbContext.Connection.SingleById<ADRESSEN>(StringHelper.ToInt(order.BillingRecipientPerson?.PersonId.LocalId));
                return adr == null ? null : dbContext.GetMainOrFirstBankAccount(adr)?.Konto;
            }
            var kontoId = StringHelper.ToInt(order.BankAccount?.Id);
            return kontoId > 0 ? dbContext.Connection.SingleById<Bankkonten>(kontoId) : null;
        }
    }
}
