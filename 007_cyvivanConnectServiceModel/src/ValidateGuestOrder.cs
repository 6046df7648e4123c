using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Check availability and compute binding fees (including discounts) for all courses in order.
    /// </summary>
	[DataContract]
    [Route("/booking/validate/guestorder")]
    [MqRequest(ChannelNames.Order, oneWay: false)]
    [Api(Description = "Check availability and compute binding fees (including discounts) for all courses in order.")]
    public class ValidateGuestOrder : RequestBase<ValidateGuestOrderResponse>
    {
        /// <summary>
        /// Order object.
        /// </summary>
        [DataMember, ApiMember(Name = "Order", DataType = "Order", IsRequired = true, ParameterType = "Body", Description = "Order")]
        public Order Order { get; set; }

        /// <summary>
        /// User account.
        /// </summary>
        [DataMember, ApiMember(Name = "UserAccount", DataType = "UserAccount", IsRequired = true, ParameterType = "Body", Description = "New user account. All DbChangeAction-Flags should be set to 'Insert'.")]
        public UserAccount UserAccount { get; set; }
    }

    /// <summary>
    /// ValidateGuestOrder response
    /// </summary>
    [DataContract]
    public class ValidateGuestOrderResponse : ResponseBase, IHasStatusUpdates
    {
        /// <summary>
        /// Order
        /// </summary>
        [DataMember]
        public Order Order { get; set; }

        /// <summary>
        /// Useraccount
        /// </summary>
        [DataMember]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Course status updates in one place (for easy notification validation)
        /// </summary>
        [DataMember, ApiMember(Name = "StatusUpdates", DataType = "List<CourseStatus>", IsRequired = false, Description = "List of course statuses")]
        public List<CourseStatus> StatusUpdates { get; set; }
    }
}
