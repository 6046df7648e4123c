namespace cyvivan.Connect
{
    public static partial class StringHelper
    {
        public static bool IsNullOrWhiteSpace(this string input)
        {
            return string.IsNullOrWhiteSpace(input);
        }

        /// <summary>Account number, bank code, IBAN and BIC as TidyUpBankdata leaves them; the bank name trimmed.</summary>
        public static void TidyUp(this cyvivan.Connect.ServiceModel.BankAccount bankAccount)
        {
            if (bankAccount == null)
                return;
            bankAccount.AccountNumber = bankAccount.AccountNumber.TidyUpBankdata();
            bankAccount.BankCode = bankAccount.BankCode.TidyUpBankdata();
            bankAccount.Iban = bankAccount.Iban.TidyUpBankdata();
            bankAccount.Bic = bankAccount.Bic.TidyUpBankdata();
            bankAccount.BankName = bankAccount.BankName?.Trim();
        }
    }
}
