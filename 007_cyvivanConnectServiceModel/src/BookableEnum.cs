using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Specifies under which circumstances a course might be booked
    /// </summary>
    [DataContract]
    public enum BookableEnum
    {
        /// <summary>
        /// Whether or not a course is booked bookable is not specified
        /// </summary>
        [EnumMember]
        NotSpecified = 0,

        /// <summary>
        /// Means, the online booking is not possible for the respective course
        /// </summary>
        [EnumMember]
        NotBookable = 1,

        /// <summary>
        /// Means, the course can be booked as usual
        /// </summary>
        [EnumMember]
        Bookable = 2,

        /// <summary>
        /// Waiting list available
        /// </summary>
        [EnumMember]
        WaitingList = 3,

        /// <summary>
        /// Booking only by phone
        /// </summary>
        [EnumMember]
        ByPhone = 5,

        /// <summary>
        /// Booking only in person in the Volkshochschule
        /// </summary>
        [EnumMember]
        InPerson = 7,

        /// <summary>
        /// If a course can be attended without booking
        /// </summary>
        [EnumMember]
        NotRequired = 8,

        /// <summary>
        /// Course only is only bookable for prospective buyers (non-branch members)
        /// </summary>
        [EnumMember]
        OnlyProspectiveBuyer = 9,

        /// <summary>
        /// Course can be booked only through voucher in adult education center
        /// </summary>
        [EnumMember]
        BoxOffice = 10,

        /// <summary>
        /// Booking only in written
        /// </summary>
        [EnumMember]
        Written = 11,

        /// <summary>
        /// Booking only through external provider
        /// </summary>
        [EnumMember]
        ExternalPartner = 12,

        /// <summary>
        /// Booked online as a request that the course administration confirms
        /// </summary>
        [EnumMember]
        OnlineByExternalRequest = 13,

        /// <summary>
        /// Booked online as a request, paid online
        /// </summary>
        [EnumMember]
        OnlineByExternalRequestAndOnlinePayment = 14,

    }
}
