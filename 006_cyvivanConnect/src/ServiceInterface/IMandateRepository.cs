/*
 * Declares mandate handling for bank accounts and orders: a validity check, creating or requesting
 * a mandate of a given type for an order, reserving a recurring mandate id for an account holder,
 * extending expiry, and gathering more details for a user's account.
 */
using System;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMandateRepository
    {
        bool HasValidMandate(IOrmLiteDbContext dbContext, BankAccount bankAccount);
        string CreateMandate(IOrmLiteDbContext dbContext, InternalOrder order, MandateType mandateType);
        /// <summary>
        /// Returns a string like CreateMandate. dontSendMail defaults to false.
        /// </summary>
        string RequestMandate(IOrmLiteDbContext dbContext, InternalOrder order, MandateType mandateType, bool dontSendMail = false);
        string ReserveRecurringMandateId(IOrmLiteDbContext dbContext, Person accountHolder);
        /// <summary>
        /// expiryDate is nullable and defaults to null.
        /// </summary>
        void ExtendExpiryDate(IOrmLiteDbContext dbContext, BankAccount bankAccount, DateTime? expiryDate = null);
        void GatherAdditionalMandateInformation(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account);
    }
}
