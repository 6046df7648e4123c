/*
 * Bank account record exchanged through the data contract. It tracks a database change action and
 * a sort index, and it carries mandate details alongside IBAN/BIC or account-number/bank-code
 * data. SetDbChangeAction lets a caller compute the new change action through a callback,
 * optionally gated by a filter. IsSame decides whether two records describe the same account,
 * preferring IBANs and otherwise comparing account number and bank code.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class BankAccount : ITrackChanges, IHasSortIndex
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }
        [DataMember]
        public string BankName { get; set; }
        [DataMember]
        public string AccountNumber { get; set; }
        [DataMember]
        public string BankCode { get; set; }
        [DataMember, NotNull, Size(max = 25)]
        public string Iban { get; set; }
        [DataMember]
        public string Bic { get; set; }
        [DataMember]
        public GlobalId AccountHolderId { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so it is not part of the serialized contract.
        /// </summary>
        public bool IsDifferentAccountHolder { get; set; }

        [DataMember]
        public MandateType MandateType { get; set; }
        [DataMember]
        public string MandateInternalId { get; set; }
        [DataMember]
        public string MandateId { get; set; }
        [DataMember]
        public DateTime? MandateDtOfSgntr { get; set; }
        [DataMember]
        public DateTime? MandateExpirationAt { get; set; }

        [DataMember, ApiMember(Name = "ExternalId", DataType = "string", IsRequired = false, Description = "Helper field for id values of external system (e.g. cyvivan.Connect.API). Can be used to map persons after update.")]
        public string ExternalId { get; set; }

        [DataMember]
        public int SortIndex { get; set; }

        public override string ToString()
        {
            // When an IBAN is present, the text shows it; otherwise it shows bank code and account
            // number.
            if (!string.IsNullOrEmpty(Iban))
            {
                return $"{BankName}, Iban={Iban} (Id={Id})";
            }

            return $"{BankName}, BLZ={BankCode}, KTONR={AccountNumber} (Id={Id})";
        }

        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            // A null filter always applies the callback; otherwise the change action is left
            // untouched unless the filter returns true.
            if (filter == null || filter(this))
            {
                DbChangeAction = getNewChangeValue(this);
            }
        }

        /// <summary>
        /// Same account: equal IBANs (ignoring case and blanks) when both have one, else equal
        /// account number and bank code.
        /// </summary>
        public bool IsSame(BankAccount other)
        {
            if (other == null)
                return false;

            // Treats null as empty, removes plain spaces only and uppercases, so "de12 3456" and
            // "DE123456" compare equal.
            string Clean(string s) => (s ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();

            // IBANs decide only when both sides have one; if just one side does, the
            // account-number comparison below is used instead.
            if (!string.IsNullOrWhiteSpace(Iban) && !string.IsNullOrWhiteSpace(other.Iban))
                return Clean(Iban) == Clean(other.Iban);

            // This account's number and code must be non-blank, so two records lacking both
            // identifiers are never the same.
            return !string.IsNullOrWhiteSpace(AccountNumber) && !string.IsNullOrWhiteSpace(BankCode)
                && Clean(AccountNumber) == Clean(other.AccountNumber) && Clean(BankCode) == Clean(other.BankCode);
        }
    }
}
