using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Data contract enum of seven modes; ConfirmAndMail is value 0 and therefore what an unset
    /// field holds.
    /// </summary>
    [DataContract]
    public enum BillingMode
    {
        [EnumMember]
        ConfirmAndMail,
        [EnumMember]
        ConfirmAndExecute,
        [EnumMember]
        Mail,
        [EnumMember]
        Both,
        [EnumMember]
        BillNow,
        [EnumMember]
        OnRequestOnly,
        [EnumMember]
        ReceiptOnly
    }
}
