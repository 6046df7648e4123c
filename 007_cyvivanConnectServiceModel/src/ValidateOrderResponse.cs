/*
 * Returns the order together with a list of course status updates; the list is null unless a
 * caller assigns it.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract()]
    public class ValidateOrderResponse : ResponseBase, IHasStatusUpdates
    {
        #region ModelInterface

        [DataMember]
        public Order Order { get; set; }

        #endregion


        #region RpcInterface

        /// <summary>
        /// Matches the StatusUpdates member of PlaceOrderResponse in name and type.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "StatusUpdates", IsRequired = false, Description = "List of course statuses", DataType = "List<CourseStatus>")]
        public List<CourseStatus> StatusUpdates { get; set; }

        #endregion
    }
}
