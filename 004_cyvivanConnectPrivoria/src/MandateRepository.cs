using System;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// SEPA mandates of the Privoria bank records (STAMMBV: mandatid, mandatam = signed on, mandatbem, ls_jn/ls_von/
    /// ls_bis = direct debit from/to). A mandate id is built like Privoria's participant mandates: the prefix, the
    /// person number with LSMandatTNStellen digits and the suffix of HLGRUNDSYS.
    /// </summary>
    public class MandateRepository : IMandateRepository, IPrivoriaRepository
    {
        public GlobalInfos GlobalInfos { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }
        public INotificationManager NotificationManager { get; set; }

        /// <summary>
        /// A signed mandate whose expiry (36 months after signing or the last debit) has not passed.
        /// </summary>
        public bool HasValidMandate(IOrmLiteDbContext dbContext, BankAccount bankAccount)
        {
            var bank = FindBank(dbContext, bankAccount);
            if (bank == null || bank.mandatid.IsNullOrEmpty() || !bank.mandatam.HasRealValue() || !bank.NotExpired())
                return false;

            var expiry = ConfigurationManager.Settings.MandateOptions.DoNotDeriveExpiryDateFromLastUsage
                ? bank.mandatam.Value.ComputeSepaMandateExpiry()
                : dbContext.GetMandateExpiry(bank.nr.GetValueOrDefault(-99), bank.iban, bank.mandatam);
            return expiry == null || expiry.Value.Date >= DateTime.Today;
        }

        /// <summary>
        /// Records a signed mandate on the order's bank account (signed today) and returns its id.
        /// </summary>
        public string CreateMandate(IOrmLiteDbContext dbContext, InternalOrder order, MandateType mandateType)
        {
            var bank = FindBank(dbContext, order.BankAccount) ?? throw new NotFoundException($"Bankverbindung {order.BankAccount} nicht gefunden.");
            bank.mandatid = bank.mandatid.WithDefault(NewMandateId(dbContext, bank));
            bank.mandatam = DateTime.Today;
            bank.mandatvon = ConfigurationManager.Settings.TargetSystemOptions.UserId;
            bank.mandatbem = (mandateType == MandateType.InvoiceRecipient ? "Mandat des Rechnungsempfängers" : "Mandat") + $" angelegt durch cyvivan.Connect (Tan {order.Tan})".Truncate(255);
            bank.sepa = "S";
            bank.ls_jn = Constants.JA;
            bank.ls_von = DateTime.Today;
            dbContext.Connection.Update(bank);
            return bank.mandatid;
        }

        /// <summary>
        /// Reserves a mandate id on the order's bank account, to be signed later, and mails the mandate form
        /// (booking_mandate.tmpl) unless dontSendMail is set.
        /// </summary>
        public string RequestMandate(IOrmLiteDbContext dbContext, InternalOrder order, MandateType mandateType, bool dontSendMail = false)
        {
            var bank = FindBank(dbContext, order.BankAccount) ?? throw new NotFoundException($"Bankverbindung {order.BankAccount} nicht gefunden.");
            if (bank.mandatid.IsNullOrEmpty())
            {
                bank.mandatid = NewMandateId(dbContext, bank);
                bank.mandatbem = $"Mandat angefordert durch cyvivan.Connect (Tan {order.Tan})".Truncate(255);
                dbContext.Connection.Update(bank);
            }

            if (!dontSendMail)
            {
                NotificationManager?.Notify("info.booking.mandate.requested", new SendEmail
                {
                    Culture = order.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = MailTemplateNames.RequestMandateTemplate,
                    DataContext = order.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions),
                    DataContextType = typeof(BookingConfirmationMailContext),
                    DataContextId = order.Id
                });
            }

            return bank.mandatid;
        }

        /// <summary>
        /// The mandate id a person's recurring mandate gets; the person keeps the one of its first bank record.
        /// </summary>
        public string ReserveRecurringMandateId(IOrmLiteDbContext dbContext, Person accountHolder)
        {
            var nr = accountHolder.PersonId.ToInt();
            var existing = dbContext.Connection.Select<STAMMBV>(s => s.nr == nr && s.typ == "T").OrderBy(s => s.lfd).FirstOrDefault(s => !s.mandatid.IsNullOrEmpty());
            return existing?.mandatid ?? FormatMandateId(nr);
        }

        /// <summary>
        /// Moves the end of direct debit (ls_bis) of the account to the date, by default 36 months from today.
        /// </summary>
        public void ExtendExpiryDate(IOrmLiteDbContext dbContext, BankAccount bankAccount, DateTime? expiryDate = null)
        {
            var bank = FindBank(dbContext, bankAccount);
            if (bank == null)
                return;

            bank.ls_bis = expiryDate ?? DateTime.Today.ComputeSepaMandateExpiry();
            dbContext.Connection.Update(bank);
            bankAccount.MandateExpirationAt = bank.ls_bis;
        }

        /// <summary>
        /// Completes the account from its bank record: mandate id, signing date and expiry.
        /// </summary>
        public void GatherAdditionalMandateInformation(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account)
        {
            var bank = FindBank(dbContext, account);
            if (bank == null || bank.mandatid.IsNullOrEmpty())
                return;

            account.MandateId = bank.mandatid;
            account.MandateDtOfSgntr = bank.mandatam.HasRealValue() ? bank.mandatam : null;
            account.MandateType = account.MandateDtOfSgntr.HasValue ? MandateType.DD2 : account.MandateType;
            account.MandateExpirationAt = bank.ls_bis.HasRealValue() ? bank.ls_bis : account.MandateDtOfSgntr?.ComputeSepaMandateExpiry();
        }

        private static STAMMBV FindBank(IOrmLiteDbContext dbContext, BankAccount account)
        {
            if (account == null)
                return null;
            if (account.Id.ToInt() > 0)
                return dbContext.Connection.SingleById<STAMMBV>(account.Id.ToInt());

            var holder = account.AccountHolderId.ToInt();
            return dbContext.Connection.Select<STAMMBV>(s => s.nr == holder).GetMatchingBankdataRecord(account);
        }

        private string NewMandateId(IOrmLiteDbContext dbContext, STAMMBV bank)
        {
            var id = FormatMandateId(bank.nr.GetValueOrDefault());
            return dbContext.Connection.Exists<STAMMBV>(s => s.mandatid == id && s.id != bank.id) ? $"{id}-{bank.lfd.GetValueOrDefault(bank.id)}" : id;
        }

        private string FormatMandateId(int personNumber)
        {
            var grundSys = GlobalInfos.GrundSys;
            var number = ConfigurationManager.Settings.MandateOptions.SkipLeadingZeros
                ? personNumber.ToString()
                : personNumber.ToString().PadLeft(grundSys.LSMandatTNStellen, '0');
            return $"{grundSys.LSMandatTNPrae}{number}{grundSys.LSMandatTNPost}";
        }
    }
}
