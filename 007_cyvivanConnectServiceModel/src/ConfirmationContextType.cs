/*
 * Data contract enum; Undefined is value 0, so an unset field reads as Undefined, and three
 * members share the Newsletter prefix.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum ConfirmationContextType {
        [EnumMember]
        Undefined,
        [EnumMember]
        BillableCourse,
        [EnumMember]
        SubscribeNewsletter,
        [EnumMember]
        NewsletterUser,
        [EnumMember]
        NewsletterLecturer,
        [EnumMember]
        NewsletterOrganization
    }
}
