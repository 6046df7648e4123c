/*
 * The using directive sits inside the namespace, which is legal and scopes it there.
 */
namespace cyvivan.Connect.ServiceModel
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum ContactEntryType {
        /// <summary>
        /// unknown is value 0, the default.
        /// </summary>
        [EnumMember]
        unknown,
        [EnumMember]
        phone,
        [EnumMember]
        email,
        [EnumMember]
        mobil,
        [EnumMember]
        fax,
        [EnumMember]
        web,
    }
}
