/*
 * Data contract enum; Append is value 0, so an unset field reads as Append, not Ignore.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum BankHandlingMode
    {
        [EnumMember]
        Append,
        [EnumMember]
        OverwriteMain,
        [EnumMember]
        AppendOnly,
        [EnumMember]
        BankingAccountPerCustomer,
        [EnumMember]
        Ignore
    }
}
