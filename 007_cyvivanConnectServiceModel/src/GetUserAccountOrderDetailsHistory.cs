/*
 * Filtered query for a user account's attended-course order history. The request combines optional
 * date ranges and registration levels with a list of extra course fields to include, and the
 * response returns OrderDetail rows together with Person records. UserAccountId also serves as
 * OwnerId and, in string form, as Sid.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Connect.Model;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request list of all attended courses. Can be filtered")]
    [Route("/useraccounts/courses")]
    [Route("/useraccounts/courses/{UserAccountId}")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class GetUserAccountOrderDetailsHistory : AuthenticatedRequest<GetUserAccountOrderDetailsHistoryResponse>, IHasContextId, IHasOwnerId
    {
        /// <summary>
        /// The parameterless constructor sets nothing, so every list, array and DateRange filter
        /// starts as null.
        /// </summary>
        public GetUserAccountOrderDetailsHistory()
        {
        }

        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "IncludeFields", IsRequired = true, DataType = "List<string>", Description = "List of extra course fields that should be returned.")]
        public List<string> IncludeFields { get; set; }

        /// <summary>
        /// Each DateRange has two nullable bounds, so a range may give only a start, only an end,
        /// or neither.
        /// </summary>
        [DataMember]
        public DateRange CourseStartDateRange { get; set; }

        [DataMember]
        public DateRange CourseEndDateRange { get; set; }

        [DataMember]
        public DateRange RegistrationDateRange { get; set; }

        [DataMember]
        public RegistrationLevel[] RegistrationLevels { get; set; }

        [IgnoreDataMember]
        public GlobalId OwnerId
        {
            get { return UserAccountId; }
        }

        /// <summary>
        /// Sid is UserAccountId.ToString(), so its format follows GlobalId's ToString.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get { return UserAccountId.ToString(); }
        }
    }

    [DataContract]
    public class DateRange
    {
        [DataMember]
        public DateTime? From { get; set; }

        [DataMember]
        public DateTime? To { get; set; }
    }

    [DataContract]
    public class GetUserAccountOrderDetailsHistoryResponse : ResponseBase
    {
        [DataMember]
        public List<OrderDetail> OrderDetails { get; set; }

        [DataMember]
        public List<Person> PersonList { get; set; }
    }
}
