using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Get UserAccount information and pre-filled order object. Just fill in missing order details list with course ids.
    /// </summary>
	[DataContract]
    [Route("/booking/createorder")]
    [MqRequest(ChannelNames.Order, oneWay: false)]
    [Api(Description = "Get UserAccount information and pre-filled order object. Just fill in missing order details list with course ids.")]
    public class CreateOrder : AuthenticatedRequest<CreateOrderResponse>
    {
        /// <summary>
        /// List of course ids. Each course id will be converted into an order details object.
        /// </summary>
        [DataMember, ApiMember(Name = "CourseIds", DataType = "list of strings", IsRequired = true, ParameterType = "Body", Description = "List of courseIds. Each courseId will be returned as a single orderDetails object in response dto.")]
        public List<GlobalId> CourseIds { get; set; }
    }

    /// <summary>
    /// CreateOrder response dto.
    /// </summary>
    public class CreateOrderResponse : ResponseBase
    {
        /// <summary>
        /// User account object
        /// </summary>
        [DataMember]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Prefilled order object.
        /// </summary>
        [DataMember]
        public Order Order { get; set; }
    }
}
