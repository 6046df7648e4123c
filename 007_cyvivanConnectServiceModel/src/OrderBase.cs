/*
 * Defines the order contract that clients send and the service stores. It has a generic base with
 * the booking header, payment, coupon, consent and attachment fields, an extended variant that
 * adds validation, booking and payment status with their error lists, and two concrete closed
 * types. DataMember marks what travels over the wire and ApiMember feeds the API metadata. The
 * OrmLite attributes shape the table: Ignore keeps a property out of it, CustomField fixes the
 * column type, and complex values such as lists are stored as serialized text. Line items hang off
 * the order through the Reference-marked OrderDetails list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// The self-referencing constraint makes each detail type name itself, so an order can only
    /// hold details built on OrderDetailBase with that same detail type, and order and detail must
    /// agree on one attendant type.
    /// </summary>
    [DataContract]
    public abstract class OrderBase<TOrderDetail, TAttendant> : IHasCulture
        where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
        where TAttendant : Attendant
    {
        [ApiMember(Name = "OrderId", DataType = "string", Description = "Unique id for order (same as in orderportal.example)", IsRequired = true)]
        [DataMember]
        public string OrderId { get; set; }

        /// <summary>
        /// Nullable; when unset, ToString prints empty parentheses after the id.
        /// </summary>
        [DataMember]
        public DateTime? OrderDate { get; set; }

        /// <summary>
        /// The column is limited to VARCHAR(5), which fits five-character codes such as de-DE.
        /// </summary>
        [ApiMember(Name = "Culture", DataType = "string", Description = "Language, e.g. de-DE, en-US", IsRequired = true)]
        [DataMember]
        [CustomField("VARCHAR(5)")]
        public string Culture { get; set; }

        [ApiMember(Name = "Rollback", DataType = "Boolean", Description = "Is guest order (READONLY)?", IsRequired = false)]
        [DataMember]
        public bool Guest { get; set; }

        /// <summary>
        /// Nullable, so an absent flag stays distinct from an explicit false.
        /// </summary>
        [ApiMember(Name = "Rollback", DataType = "Boolean", Description = "Simulate registration (Can be used for testing)", IsRequired = false)]
        [DataMember]
        public bool? Rollback { get; set; }

        [ApiMember(Name = "Tan", DataType = "string", Description = "Transaction number; can be used as additional identifier", IsRequired = false)]
        [DataMember]
        [CustomField("VARCHAR(50)")]
        public string Tan { get; set; }

        /// <summary>
        /// Also serves as the owner id of a PlaceOrder request, which reads this value through
        /// IHasOwnerId.
        /// </summary>
        [ApiMember(Name = "UserAccountId", DataType = "string", Description = "Id of user account (=customer)", IsRequired = true)]
        [DataMember]
        [CustomField("VARCHAR(30)")]
        public GlobalId UserAccountId { get; set; }

        [ApiMember(Name = "BillToAddressId", DataType = "string", Description = "Id of billing recipient (Person must exists in user account's person list)", IsRequired = true)]
        [DataMember]
        [CustomField("VARCHAR(30)")]
        public GlobalId BillToAddressId { get; set; }

        [ApiMember(Name = "ConfirmationBy", DataType = "string", Description = "Id of person that must confirm registration", IsRequired = false)]
        [DataMember]
        public GlobalId ConfirmationBy { get; set; }

        /// <summary>
        /// Sent over the wire but, marked Ignore, never written to the table.
        /// </summary>
        [ApiMember(Name = "ConfirmationBaseLink", DataType = "string", Description = "Link to confirmation form", IsRequired = false)]
        [DataMember]
        [Ignore]
        public string ConfirmationBaseLink { get; set; }

        /// <summary>
        /// The whole object is stored as serialized text in one VARCHAR(MAX) column rather than in
        /// a table of its own.
        /// </summary>
        [ApiMember(Name = "PaymentDetails", DataType = "PaymentDetails", Description = "Payment details, e.g. payment methode, id of bank account", IsRequired = true)]
        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public PaymentDetails PaymentDetails { get; set; }

        /// <summary>
        /// Stored the same way, as one serialized text column.
        /// </summary>
        [ApiMember(Name = "RedeemedCoupons", DataType = "List of Coupon", Description = "List of validated coupons", IsRequired = false)]
        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<Coupon> RedeemedCoupons { get; set; }

        [ApiMember(Name = "RedeemedPromotions", IsRequired=true, Description="List of redeemed promotions", DataType="List<Promotion>")]
        [DataMember]
        public List<PromotionCode> RedeemedPromotions { get; set; }

        /// <summary>
        /// Kept out of the table by Ignore, so an order loaded from storage carries no totals until
        /// they are filled in again.
        /// </summary>
        [ApiMember(Name = "TotalFees", DataType = "CourseFee", Description = "Fee information. Field will be returned after first validate order call and contains total sums of current fees.", IsRequired = false)]
        [DataMember]
        [Ignore]
        public BasicFee TotalFees { get; set; }

        [ApiMember(Name = "Note", DataType = "string", Description = "Additional note", IsRequired = false)]
        [DataMember]
        public string Note { get; set; }
        
        [DataMember]
        [ApiMember(Name="InternalNote", IsRequired=false, Description="Internal note", DataType="string")]
        public string InternalNote { get; set; }

        [ApiMember(Name = "Token", DataType = "string", Description = "Token to grant one-time access to order object", IsRequired = false)]
        [DataMember]
        public string Token { get; set; }

        [ApiMember(Name = "IPv4", DataType = "string", Description = "IP adress (optional)", IsRequired = false)]
        [DataMember]
        public string IPv4 { get; set; }

        [ApiMember(Name = "Newsletter", DataType = "boolean", Description = "Does user want to subscripe to newsletter?", IsRequired = false)]
        [DataMember]
        public bool Newsletter { get; set; }
        
        [ApiMember(Name = "NewsletterPostal", DataType = "boolean", Description = "Does user want to subscripe to postal newsletter?", IsRequired = false)]
        [DataMember]
        public bool NewsletterPostal { get; set; }

        [ApiMember(Name = "PrivacyPolicy", DataType = "boolean", Description = "Has user accepted the PrivacyPolicy?", IsRequired = false)]
        [DataMember]
        public bool PrivacyPolicy { get; set; }

        [DataMember]
        [ApiMember(Name="Survey", IsRequired=false, Description="Does user allow participation in customer surveys?", DataType="SurveyEnum")]
        public SurveyEnum Survey { get; set; }

        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        [ApiMember(Name="Attachments", IsRequired=true, Description="Attachments", DataType="List<AttachmentInfo>")]
        public List<AttachmentInfo> Attachments { get; set; }

        /// <summary>
        /// Reference makes OrmLite keep line items as rows of their own table instead of a column
        /// here; the list is only filled or written when loading or saving with references. For
        /// Order, the child's OrderId property fits OrmLite's convention of parent type name plus
        /// Id.
        /// </summary>
        [ApiMember(Name = "OrderDetails", DataType = "List of OrderDetail", Description = "List of courses in current order", IsRequired = false)]
        [DataMember]
        [Reference]
        public List<TOrderDetail> OrderDetails { get; set; }

        /// <summary>
        /// Virtual, so a derived order type can supply its own link.
        /// </summary>
        [DataMember]
        [ApiMember(Name="Link", IsRequired=true, Description="Link to order on homepage", DataType="string")]
        public virtual string Link { get; set; }

        [DataMember]
        [ApiMember(Name="Referrer", IsRequired=true, Description="Code of referrer (facebook, newspaper, catalog)", DataType="string")]
        public string Referrer { get; set; }

        [DataMember]
        [ApiMember(Name="SubmittedBy", IsRequired=false, Description="Person that submitted the order", DataType="string")]
        public string SubmittedBy { get; set; }

        [DataMember]
        [ApiMember(Name="Channel", IsRequired=false, Description="", DataType="string")]
        public OrderChannel Channel { get; set; }

        /// <summary>
        /// For example, OrderId "A-17" with no date gives "A-17 ()", since string.Format writes
        /// null arguments as empty text; with a date, the date follows in the current culture's
        /// format.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", OrderId, OrderDate);
        }
        
        [DataMember]
        [ApiMember(Name="PortalInvoiceName", IsRequired=false, Description="", DataType="string")]
        public string PortalInvoiceName { get; set; }
    }

    /// <summary>
    /// Adds processing state: three status fields with matching error lists record where
    /// validation, booking and payment stand, and Protocols keeps a serialized log. The constraints
    /// repeat the base's so the generic arguments stay valid.
    /// </summary>
    [DataContract]
    public abstract class ExtendedOrderBase<TOrderDetail, TAttendant> : OrderBase<TOrderDetail, TAttendant>
        where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
        where TAttendant : Attendant
    {
        [DataMember]
        public bool OneWay { get; set; }

        /// <summary>
        /// Status columns are declared VARCHAR(25).
        /// </summary>
        [DataMember]
        [CustomField("VARCHAR(25)")]
        public ValidationStatus ValidationStatus { get; set; }

        [DataMember]
        [CustomField("VARCHAR(25)")]
        public BookingStatus BookingStatus { get; set; }

        [DataMember]
        [CustomField("VARCHAR(25)")]
        public PaymentStatus PaymentStatus { get; set; }

        [DataMember]
        public string MandateCreated { get; set; }

        [DataMember]
        public string MandateRequested { get; set; }

        [DataMember]
        public string WS_Version { get; set; }

        [DataMember]
        public int WS_InstanceId { get; set; }

        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<OrderProtocol> Protocols { get; set; }

        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<ResponseError> ValidationErrors { get; set; }

        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<ResponseError> BookingErrors { get; set; }

        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<ResponseError> PaymentErrors { get; set; }

        [DataMember]
        public UserAccount UserAccount { get; set; }
        
    }

    /// <summary>
    /// Closes the generics with OrderDetail and Attendant; OrderDetail satisfies the constraint
    /// because it derives from OrderDetailBase&lt;OrderDetail, Attendant&gt;.
    /// </summary>
    [Api("Order object to book several courses at once")]
    [DataContract]
    public class Order : OrderBase<OrderDetail, Attendant>
    {
    }

    /// <summary>
    /// Same closing as Order but on the extended base, so both share one detail and attendant type.
    /// </summary>
    [Api("Extended order object, mainly used for debugging purposes")]
    [DataContract]
    public class ExtendedOrder : ExtendedOrderBase<OrderDetail, Attendant>
    {

    }
}
