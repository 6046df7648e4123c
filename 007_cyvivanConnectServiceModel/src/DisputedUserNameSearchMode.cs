/*
 * Data contract enum of three search modes; None is value 0.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum DisputedUserNameSearchMode
    {
        [EnumMember]
        None,
        [EnumMember]
        Login,
        [EnumMember]
        LoginAndFullName
    }
}
