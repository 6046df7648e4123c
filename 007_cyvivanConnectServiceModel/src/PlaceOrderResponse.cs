/*
 * Response holding the placed order, the user account and course status updates; Sid derives an id
 * string from the order.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
	public class PlaceOrderResponse : ResponseBase, IHasContextId, IHasStatusUpdates
	{
        // Public Properties

        #region ModelInterface

        [DataMember]
        public Order Order { get; set; }

        [DataMember]
        public UserAccount UserAccount { get; set; }
        #endregion

        #region RpcInterface

        [DataMember]
        [ApiMember(Name = "StatusUpdates", IsRequired = false, Description = "List of course statuses", DataType = "List<CourseStatus>")]
        public List<CourseStatus> StatusUpdates { get; set; }
        #endregion


        /// <summary>
        /// Excluded from serialization and read-only; it is recomputed on each read from Order.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get
            {
                // Without an order there is no id to report, so the getter returns null.
                if (this.Order != null)
                {
                    // Converts the order id to its text form with ToString.
                    return this.Order.OrderId.ToString();
                }

                return null;
            }
        }
    }
}
