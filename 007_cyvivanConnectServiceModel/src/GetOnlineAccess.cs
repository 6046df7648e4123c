/*
 * Batch request for online access data: the caller sends one CourseRegistrationContainer per
 * person-and-course registration, and the response lists CourseOnlineAccessData entries in
 * OnlineAccessInfos. It declares no [Route].
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request details for online access data")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class GetOnlineAccess : AuthenticatedRequest<GetOnlineAccessResponse>
    {
        [DataMember]
        public List<CourseRegistrationContainer> CourseRegistrationContainers { get; set; }
    }

    [DataContract]
    public class GetOnlineAccessResponse : ResponseBase
    {
        [DataMember]
        public List<CourseOnlineAccessData> OnlineAccessInfos { get; set; }
    }

    [DataContract]
    public class CourseRegistrationContainer
    {
        [DataMember]
        public GlobalId PersonId { get; set; }

        [DataMember]
        public GlobalId CourseId { get; set; }

        /// <summary>
        /// The registration id is carried as a string here, while GetInvoiceDocument types its
        /// InternalRegistrationId as an int.
        /// </summary>
        [DataMember]
        public string InternalRegistrationId { get; set; }
    }
}
