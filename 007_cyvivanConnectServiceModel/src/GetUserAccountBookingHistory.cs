using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Requires authentication. Both routes are served, and the second one binds UserAccountId from
    /// the path.
    /// </summary>
    [Api("Request list of all attended courses UserAccount.")]
    [Route("/useraccounts/orders")]
    [Route("/useraccounts/orders/{UserAccountId}")]
    [DataContract]
    [MqRequest("user")]
    public class GetUserAccountBookingHistory : AuthenticatedRequest<GetUserAccountBookingHistoryResponse>, IHasOwnerId
    {
        /// <summary>
        ///     From which date are orders requested
        /// </summary>
        [DataMember]
        public DateTime? From { get; set; }

        /// <summary>
        ///     Until which date are orders requested - default is the current date
        /// </summary>
        [DataMember]
        public DateTime? To { get; set; }

        /// <summary>
        ///     How many courses should be fetched at once
        /// </summary>
        [DataMember]
        public int? Limit { get; set; }

        /// <summary>
        /// Should orders of offline registraions be shown?
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SuppressOffline", IsRequired = true, Description = "Do not show offline orders", DataType = "bool?")]
        public bool? SuppressOffline { get; set; }

        /// <summary>
        /// User account id
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserAccountId", IsRequired = true, Description = "UserAccountId", DataType = "GlobalId")]
        public GlobalId UserAccountId { get; set; }

        /// <summary>
        /// Exposes UserAccountId as the owner, so owner checks compare against the requested
        /// account. A null UserAccountId gives a null owner.
        /// </summary>
        public GlobalId OwnerId { get { return UserAccountId; } }
    }

    /// <summary>
    /// Returns the orders that match the From/To range, Limit and the offline filter.
    /// </summary>
    [DataContract]
    public class GetUserAccountBookingHistoryResponse : ResponseBase
    {
        /// <summary>
        /// Can be empty when the account has no orders in range.
        /// </summary>
        [DataMember]
        public List<Order> Orders { get; set; }
    }
}
