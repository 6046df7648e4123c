/*
 * Scores how closely a candidate bank account and holder match the stored account and holder pair,
 * giving an integer confidence from 0 to 100. The constructor fixes the stored pair.
 * ComputeConfidence compares four aspects: names, address, contact values and bank identifiers.
 * Each aspect is capped at 1, and they are combined with weights 2, 1, 1 and 6 out of 10. ToString
 * prints holder, account and confidence only when both sides of the pair are set.
 */
using System;
using System.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public class BankAccountSearchResult
    {
        public BankAccount BankAccount { get; private set; }
        public Person AccountHolder { get; private set; }
        /// <summary>
        /// Public setter, so callers can overwrite the computed score; ComputeConfidence sets it to
        /// 0 when either input is null.
        /// </summary>
        public int Confidence { get; set; }


        public BankAccountSearchResult(BankAccount b, Person p)
        {
            this.BankAccount = b;
            this.AccountHolder = p;
        }

        /// <summary>
        /// The stored AccountHolder and BankAccount are dereferenced without checks, so both must
        /// be non-null. Example: person 1.0, address 0.4, contact 0, bank 1.0 gives
        /// 100*(2+0.4+0+6)/10 = 84. Truncation happens before the final clamp, so a negative name
        /// score, for example person -0.2 with everything else 0, yields -4 and then 0.
        /// </summary>
        public void ComputeConfidence(BankAccount otherBank, Person otherAccountHolder)
        {
            if (otherBank == null || otherAccountHolder == null)
            {
                this.Confidence = 0;
                return;
            }

            // Person similarity
            double personSimilarity = 0.0;
            {
                // A crossed match (last name equal to the other's first name) earns 0.3 instead of
                // 0.5, and a miss subtracts 0.1. The name score therefore ranges from -0.2 to 1.0;
                // for example, one exact match plus one crossed match gives 0.8.
                if (this.AccountHolder.LastName.RobustEquals(otherAccountHolder.LastName))
                    personSimilarity += 0.50;
                else if (this.AccountHolder.LastName.RobustEquals(otherAccountHolder.FirstName))
                    personSimilarity += 0.30;
                else
                    personSimilarity -= 0.10;

                if (this.AccountHolder.FirstName.RobustEquals(otherAccountHolder.FirstName))
                    personSimilarity += 0.50;
                else if (this.AccountHolder.FirstName.RobustEquals(otherAccountHolder.LastName))
                    personSimilarity += 0.30;
                else
                    personSimilarity -= 0.10;

                // ensure max 1
                personSimilarity = Math.Min(1.0, personSimilarity);
            }

            // Person address similarity
            double personAddressSimilarity = 0.0;
            {
                // The four address weights add up to exactly 1.0, so the cap below never lowers
                // the value.
                if (this.AccountHolder.Street.RobustEquals(otherAccountHolder.Street))
                    personAddressSimilarity += 0.4;
                if (this.AccountHolder.StreetNumber.RobustEquals(otherAccountHolder.StreetNumber))
                    personAddressSimilarity += 0.2;
                if (this.AccountHolder.PostalCode.RobustEquals(otherAccountHolder.PostalCode))
                    personAddressSimilarity += 0.2;
                if (this.AccountHolder.City.RobustEquals(otherAccountHolder.City))
                    personAddressSimilarity += 0.2;

                // ensure max 1
                personAddressSimilarity = Math.Min(personAddressSimilarity, 1.0);
            }

            // Person contact information similarity
            double personContactSimilarity = 0.0;
            {
                // Each value shared by both contact lists adds 0.5, so two shared values reach the
                // cap. Intersect counts a repeated value once.
                if (this.AccountHolder.ContactInformation.NotNullOrEmpty() && otherAccountHolder.ContactInformation.NotNullOrEmpty())
                {
                    var contactThis = this.AccountHolder.ContactInformation.Select(x => x.Value);
                    var contactOther = otherAccountHolder.ContactInformation.Select(x => x.Value);

                    personContactSimilarity = Math.Min(contactThis.Intersect(contactOther).Count() * 0.5, 1.0);
                }
            }

            // Bankaccount similarity
            double bankAccountSimilarity = 0.0;
            {
                // A match on bank code plus account number, or on IBAN, gives the full score on
                // its own. A BIC match alone gives only 0.2.
                if (BankAccount.BankCode.RobustEquals(otherBank.BankCode) && BankAccount.AccountNumber.RobustEquals(otherBank.AccountNumber))
                    bankAccountSimilarity += 1;
                if (BankAccount.Bic.RobustEquals(otherBank.Bic))
                    bankAccountSimilarity += 0.2;
                if (BankAccount.Iban.RobustEquals(otherBank.Iban))
                    bankAccountSimilarity += 1;

                // ensure max 1
                bankAccountSimilarity = Math.Min(bankAccountSimilarity, 1.0);
            }

            // compute confidence
            this.Confidence = (int)(100.0 * (2.0 * personSimilarity +
                                             1.0 * personAddressSimilarity +
                                             1.0 * personContactSimilarity +
                                             6.0 * bankAccountSimilarity) / 10.0);

            // ensure value between 0 and 100
            this.Confidence = Math.Max(0, Math.Min(this.Confidence, 100));
        }

        /// <summary>
        /// Renders as "holder||account||confidence%".
        /// </summary>
        public override string ToString()
        {
            if (this.BankAccount != null && this.AccountHolder != null)
                return $"{this.AccountHolder}||{this.BankAccount}||{this.Confidence}%";
            else
                return base.ToString();
        }
    }
}
