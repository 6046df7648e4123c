/*
 * Maps EPAYMENT rows for OrmLite with an int Id that is generated at insert, and stores amounts as
 * decimal? rather than double?.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.FluentValidation;
using ServiceStack.Model;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria.Entities
{
    public class EPAYMENT : IHasId2<int>
    {
        /// <summary>
        /// The Sequence attribute below repeats this literal instead of referencing the constant,
        /// so renaming the sequence means changing both places.
        /// </summary>
        public const string ORACLE_PK_SEQUENCE_NAME = "SEQ_AUTO_EPAYMENT";

        /// <summary>
        /// With AutoIncrement plus Sequence, OrmLite's Oracle dialect draws the key from the named
        /// sequence on insert. A new row should therefore leave Id at 0 and not supply its own
        /// value.
        /// </summary>
        [AutoIncrement]
        [Sequence(Name = "SEQ_AUTO_EPAYMENT")]
        [PrimaryKey]
        public int Id { get; set; }
        public int? emailxmlid { get; set; }
        public string payonline { get; set; }
        public string tid { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Amounts here are decimal?, which holds base-ten values such as 0.10 exactly, unlike the
        /// double? columns in EMAILXML.
        /// </summary>
        public decimal? amount { get; set; }
        public string institution { get; set; }
        public string expiry { get; set; }
        public string cardholder { get; set; }
        public string blz { get; set; }
        public string bank { get; set; }
        public string bic { get; set; }
        public string iban { get; set; }
        public string kontoinhaber { get; set; }
        public string kontonr { get; set; }
        public DateTime? ordertime { get; set; }
        public string payerid { get; set; }
        public decimal? feeamount { get; set; }
        public decimal? zubuchen { get; set; }
        public string payment_complete { get; set; }
        public string authorizationID { get; set; }
        public int? captures { get; set; }
        public decimal? payed { get; set; }
        public DateTime? authorizationTime { get; set; }
    }
}
