using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Values are explicit, with None at -1, so an unset field reads EnoughSeatsAvailable (0), not
    /// None.
    /// </summary>
    [DataContract]
    public enum AvailabilityEnum
    {
        [EnumMember]
        None = -1,

        [EnumMember]
        EnoughSeatsAvailable = 0,

        [EnumMember]
        FewSeatsLeft = 1,

        [EnumMember]
        SoldOut = 2,

        /// <summary>
        /// Course is neither bookable nor can be selected.
        ///
        /// Use if: Like sold out course except MaxNumParticipants = 0 
        ///
        /// </summary>
        [EnumMember]
        [Obsolete]
        Disabled = 3,
    }
}
