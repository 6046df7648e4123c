/*
 * Describes one line item of an order: either a course registration, with its mode, attendants,
 * sub modules, fees and cancellation terms, or a coupon purchase with its value, recipient and
 * design. Fields marked Ignore, such as Fees, Course, SubModules2, CancellationTerms and
 * HasInvoiceData, travel in messages but are not columns in the table. OrderDetail is the concrete
 * type used by Order and adds the OrderId link back to its order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// The first type parameter is the deriving type itself and is passed on to OdSubModule, so sub
    /// modules keep the same detail and attendant types. TAtt only needs to be a class here, while
    /// OrderBase narrows it to Attendant.
    /// </summary>
    [DataContract]
    public abstract class OrderDetailBase<TOd, TAtt>
        where TOd : OrderDetailBase<TOd, TAtt>
        where TAtt : class
    {
        [ApiMember(Name = "CourseId", DataType = "string", Description = "Global Course id", IsRequired = true)]
        [DataMember]
        [CustomField("VARCHAR(30)")]
        public GlobalId CourseId { get; set; }

        [ApiMember(Name = "RegistrationMode", DataType = "RegistrationMode", Description = "Mode of registration, eg. normal, pair, multiple", IsRequired = true)]
        [DataMember]
        [CustomField("VARCHAR(30)")]
        public RegistrationMode RegistrationMode { get; set; }
        
        [DataMember]
        [ApiMember(Name = "ReservationMode", IsRequired=true, Description="ReservationMode", DataType="ReservationMode")]
        public ReservationMode ReservationMode { get; set; }

        [ApiMember(Name = "Fees", DataType = "Fee", Description = "Fees for course", IsRequired = true)]
        [DataMember]
        [Ignore]
        public BasicFee Fees { get; set; }

        [ApiMember(Name = "Note", DataType = "string", Description = "Additional note", IsRequired = true)]
        [DataMember]
        public string Note { get; set; }

        [ApiMember(Name = "Course", DataType = "Course", Description = "Course information (not persisted to db)", IsRequired = false)]
        [DataMember]
        [Ignore]
        public CourseDetails Course { get; set; }

        /// <summary>
        /// Has neither CustomField nor Ignore, so OrmLite stores the list as serialized text in the
        /// line item's row.
        /// </summary>
        [ApiMember(Name = "Attendants", DataType = "List of Attendants", Description = "List of Attendants. Id of attendant must exist in UserAccount's personList field.", IsRequired = true)]
        [DataMember]
        public List<TAtt> Attendants { get; set; }

        /// <summary>
        /// Serialized under the property name SubModules2, because DataMember sets no Name; the
        /// ApiMember name only affects the metadata.
        /// </summary>
        [ApiMember(Name = "SubModules", DataType = "List of SubModules", Description = "List of sub modules, e.g. series of single courses.", IsRequired = true)]
        [DataMember]
        [Ignore]
        public List<OdSubModule<TOd, TAtt>> SubModules2 { get; set; }
        
        [DataMember]
        [ApiMember(Name = "ValidationOptions", IsRequired=true, Description="Validation options", DataType="ValidationTyp")]
        public ValidationOptions ValidationOptions { get; set; }

        [ApiMember(Name = "Type", DataType = "OrderDetailType", Description = "Type of order detail: Course or Coupon", IsRequired = false)]
        [DataMember]
        public OrderDetailType Type { get; set; }

        /// <summary>
        /// Nullable, so a line item without a coupon value stays empty.
        /// </summary>
        [ApiMember(Name = "CouponValue", DataType = "decimal", Description = "Value of new coupon", IsRequired = false)]
        [DataMember]
        public decimal? CouponValue { get; set; }

        [ApiMember(Name = "CouponNote", DataType = "string", Description = "Note for Coupon recipient(?)", IsRequired = false)]
        [DataMember]
        public string CouponNote { get; set; }

        [ApiMember(Name = "CouponRecipient", DataType = "string", Description = "Coupon recipient", IsRequired = false)]
        [DataMember]
        public string CouponRecipient { get; set; }

        [ApiMember(Name = "CouponMotif", DataType = "string", Description = "Coupon motif (background pdf)", IsRequired = false)]
        [DataMember]
        public string CouponMotif { get; set; }

        /// <summary>
        /// The wire name is CouponDynamicData, taken from the property, while the metadata lists
        /// DynamicData.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DynamicData", IsRequired=false, Description="Dynamic data for coupon.", DataType="IDictionary<string, object>")]
        public IDictionary<string, object> CouponDynamicData { get; set; }

        [DataMember]
        [ApiMember(Name = "HoldReservationTill", IsRequired=false, Description="Hold reservation till", DataType="DateTime?")]
        public DateTime? HoldReservationTill { get; set; }

        [ApiMember(Name = "Readonly", DataType = "Boolean", Description = "Is line item readonly?", IsRequired = false)]
        [DataMember]
        public bool? Readonly { get; set; }

        [ApiMember(Name = "CancellationTerms", IsRequired=false, Description="Terms for registration cancellation", DataType="OrderDetailCancellationTerms")]
        [DataMember]
        [Ignore]
        public OrderDetailCancellationTerms CancellationTerms { get; set; }


        /// <summary>
        /// Flag for responses only; Ignore keeps it out of storage.
        /// </summary>
        [ApiMember(Name = "HasInvoiceData", DataType = "Boolean", IsRequired = false, Description = "Shows if there is downnloadable invoice data")]
        [DataMember]
        [Ignore]
        public bool HasInvoiceData { get; set; }
    }

    [Api("Registration info for single course")]
    [DataContract]
    public class OrderDetail : OrderDetailBase<OrderDetail, Attendant>
    {
        /// <summary>
        /// Links the row to its Order; the name fits OrmLite's reference convention of parent type
        /// plus Id, which the Reference-marked OrderDetails list relies on.
        /// </summary>
        [ApiMember(Name="OrderId", DataType="string", Description="Unique id for order (same as in orderportal.example)", IsRequired=true)]
        [DataMember]
        public string OrderId { get; set; }
    }
}
