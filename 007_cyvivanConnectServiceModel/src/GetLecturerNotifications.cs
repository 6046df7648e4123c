/*
 * Request for a lecturer's notifications, and a response that carries each notification as a loose
 * string-to-object map rather than as a typed class.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request list of all notifications of lecturer.")]
    [Route("/lecturer/notifications")]
    [Route("/lecturer/notifications/{LecturerId}")]
    [DataContract]
    [MqRequest(Typecast.Lecturer)]
    public class GetLecturerNotifications : AuthenticatedRequest<GetLecturerNotificationsResponse>
    {
        [DataMember]
        public GlobalId? LecturerAccountId { get; set; }
    }

    [DataContract]
    public class GetLecturerNotificationsResponse : ResponseBase
    {
        /// <summary>
        /// This model fixes neither the keys nor the value types of each map, so consumers read
        /// entries by name.
        /// </summary>
        [DataMember]
        public List<IDictionary<string, object>> Notifications { get; set; }
    }
}
