using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class BankAccountExtensions
    {
        /// <summary>
        /// Brings IBAN, BIC, account number and bank code into their plain form (letters and digits, upper case)
        /// before the account is compared with stored ones; empty values stay as they are.
        /// </summary>
        public static void TidyUp(this BankAccount account)
        {
            if (account == null)
                return;

            account.Iban = tidyUp(account.Iban);
            account.Bic = tidyUp(account.Bic);
            account.AccountNumber = tidyUp(account.AccountNumber);
            account.BankCode = tidyUp(account.BankCode);
        }

        private static string tidyUp(string value) => string.IsNullOrEmpty(value) ? value : value.TidyUpBankdata();
    }
}
