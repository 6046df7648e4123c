/*
 * Request and response contract for registration statistics on /admin/stats/orders. The request
 * carries an optional From/To window plus a day count, and the response returns the matching
 * OrderStats as a list. Both types use [DataContract], so only their [DataMember] properties are
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// ForLastNDays is a plain int, so an omitted value arrives as 0 and cannot be told apart from
    /// an explicit 0.
    /// </summary>
    [Api("Get statistics for recent registration.")]
    [Route("/admin/stats/orders")]
    [DataContract]
    [MqRequest("maintenance")]
    public class GetOrderStats : AuthenticatedRequest<GetOrderStatsResponse>
    {
        /// <summary>
        /// From
        /// </summary>
        [DataMember]
        [ApiMember(Name = "From", IsRequired = false, Description = "From", DataType = "DateTime")]
        public DateTime? From { get; set; }

        /// <summary>
        /// To.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "To", IsRequired = false, Description = "To. Defaults to DateTime.Now()", DataType = "DateTime")]
        public DateTime? To { get; set; }

        /// <summary>
        /// Number of days
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ForLastNDays", IsRequired = false, Description = "Deprecated: Number of days to retrieve stats for. Only used, if from is empty.", DataType = "Integer")]
        public int ForLastNDays { get; set; }
    }

    [DataContract]
    public class GetOrderStatsResponse : ResponseBase
    {
        [DataMember]
        [ApiMember(Name = "OrderStats", IsRequired = false, Description = "OrderStats", DataType = "List of OrderStats")]
        public List<OrderStats> OrderStats { get; set; }

    }

}
