/*
 * Coupon (voucher) as exposed through the API. It holds its identifying number and verification
 * code, validity and expiry flags, and credit amounts. A free-form dictionary holds extra content.
 * ToString gives a short summary of the remaining and total credit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class Coupon
    {
        [DataMember, ApiMember(Name = "Id", DataType = "string", IsRequired = false, Description = "Id of coupon in database.")]
        public string Id { get; set; }

        [DataMember, ApiMember(Name = "OwnerId", DataType = "string", IsRequired = false, Description = "Id of owner of coupon")]
        public string OwnerId { get; set; }

        /// <summary>
        /// Number and VerificationCode are the two fields marked required in the API metadata.
        /// </summary>
        [DataMember, ApiMember(Name = "Number", DataType = "string", IsRequired = true, Description = "Sequential number to identify coupon.")]
        public string Number { get; set; }

        [DataMember, ApiMember(Name = "Code", DataType = "string", IsRequired = true, Description = "Code to verify coupon")]
        public string VerificationCode { get; set; }

        /// <summary>
        /// IsValid, IsExpired and ExpirationDate are independent values; nothing in this class
        /// derives one from another.
        /// </summary>
        [DataMember, ApiMember(Name = "IsValid", DataType = "bool", IsRequired = false, Description = "Is coupon still valid?")]
        public bool IsValid { get; set; }

        [DataMember, ApiMember(Name = "IsValid", DataType = "bool", IsRequired = false, Description = "Is coupon already expired?")]
        public bool IsExpired { get; set; }

        [DataMember, ApiMember(Name = "ExpirationDate", DataType = "dateTime", IsRequired = false, Description = "Is coupon already expired?")]
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// The three credit amounts are decimals even though the API metadata lists them as double.
        /// </summary>
        [DataMember, ApiMember(Name = "TotalCredit", DataType = "double", IsRequired = false, Description = "Original credit on coupon")]
        public decimal TotalCredit { get; set; }

        [DataMember, ApiMember(Name = "RemainingCredit", DataType = "double", IsRequired = false, Description = "Remaining credit on coupon")]
        public decimal RemainingCredit { get; set; }

        /// <summary>
        /// Credit taken from this coupon for the current order, as opposed to the remaining
        /// balance.
        /// </summary>
        [DataMember, ApiMember(Name = "AppliedCredit", DataType = "double", IsRequired = false, Description = "AppliedCredit credit on current order")]
        public decimal AppliedCredit { get; set; }

        [DataMember, ApiMember(Name = "Note", DataType = "string", IsRequired = false, Description = "Note (e.g. when buying coupon)")]
        public string Note { get; set; }

        [DataMember, ApiMember(Name = "Recipient", DataType = "string", IsRequired = false, Description = "Coupon recipient")]
        public string Recipient { get; set; }

        [DataMember, ApiMember(Name = "Motif", DataType = "string", IsRequired = false, Description = "Optional motif (=name of pdf file which is used as background)")]
        public string Motif { get; set; }

        /// <summary>
        /// Values are typed as object, so their shape on the wire depends on the serializer in use.
        /// </summary>
        [DataMember, ApiMember(Name = "DynamicData", DataType = "IDictionary<string, object>", IsRequired = false, Description = "Dynamic fields for extra content.")]
        public IDictionary<string, object> DynamicData { get; set; }

        public override string ToString()
        {
            // The "C" format uses the current culture; with en-US, RemainingCredit 12.5 and
            // TotalCredit 50 for number 1001 give "Coupon 1001-$12.50 ($50.00)".
            return $"Coupon {Number}-{RemainingCredit:C} ({TotalCredit:C})";
        }
    }
}
