using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Auto confirm reservation. Call will approve (or cancel) registration for all courses. (Call is usually requested by scheduled task.)
    /// </summary>
	[DataContract]
    [Api(Description = "Auto confirm reservation. Call will approve (or cancel) registration for all courses. (Call is usually requested by scheduled task.)")]
    [Alias("ITEM_RESERVATIONS")]
    public class AutoConfirmReservation : IReturn<PlaceOrderResponse>, IHasId<int>, IHasDueDate
    {
        /// <summary>
        /// Id is the auto-incremented key of the ITEM_RESERVATIONS row this request is stored as,
        /// not an order id.
        /// </summary>
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// OrderId of ITEM_ORDERS record.
        /// </summary>
        [DataMember, ApiMember(Name = "OrderId", DataType = "string", IsRequired = true, Description = "OrderId of ITEM_ORDERS record")]
        public string OrderId { get; set; }

        /// <summary>
        /// Due date / Reservation date
        /// </summary>
        [DataMember, ApiMember(Name = "DueDate", DataType = "DateTime", IsRequired = true, Description = "Due date")]
        [Ignore]
        public DateTime? DueDate { get; set; } 

        /// <summary>
        /// Cancel order
        /// </summary>
        [DataMember, ApiMember(Name = "Cancel", DataType = "bool", IsRequired = true, Description = "Cancel")]
        public bool Cancel { get; set; }

        /// <summary>
        /// Is this the last attempt to confirm this reservation.
        /// </summary>
        [IgnoreDataMember, Ignore]
        public bool? IsLastAttempt { get; set; }
    }
}
