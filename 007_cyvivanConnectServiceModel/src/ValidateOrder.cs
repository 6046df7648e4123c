/*
 * Authenticated request that carries one order and expects a ValidateOrderResponse.
 */
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack;


namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// The only route has no path variables, so the order travels in the body.
    /// </summary>
    [Route("/booking/validate/order")]
    [DataContract]
    [Api("Check availability and compute binding fees (including discounts) for all courses in order.")]
    [MqRequest("order", false, 60000, 1)]
    public class ValidateOrder : AuthenticatedRequest<ValidateOrderResponse>
    {
        #region ModelInterface

        [ApiMember(Name = "Order", DataType = "Order", IsRequired = true, ParameterType = "Body", Description = "Order")]
        [DataMember]
        public Order Order { set; get; }

        #endregion
    }
}
