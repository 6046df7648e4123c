/*
 * Request for a user account's notifications, with the account id taken from the route. The
 * response has the same shape as the lecturer notification response: a list of string-to-object
 * maps.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request list of all notifications of UserAccount.")]
    [Route("/useraccounts/notifications")]
    [Route("/useraccounts/notifications/{UserAccountId}")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class GetUserAccountNotifications : AuthenticatedRequest<GetUserAccountNotificationsResponse>
    {
        /// <summary>
        /// Unlike LecturerAccountId in the lecturer request, this id is not nullable.
        /// </summary>
        [DataMember]
        public GlobalId UserAccountId { get; set; }
    }

    [DataContract]
    public class GetUserAccountNotificationsResponse : ResponseBase
    {
        [DataMember]
        public List<IDictionary<string, object>> Notifications { get; set; }
    }
}
