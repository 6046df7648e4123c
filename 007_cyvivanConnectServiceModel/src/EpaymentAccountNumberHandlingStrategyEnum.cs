/*
 * Data contract enum; Config is value 0, and the two Or members combine Config and Existing in
 * either order.
 */
namespace cyvivan.Connect.ServiceModel
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum EpaymentAccountNumberHandlingStrategyEnum
    {
        [EnumMember]
        Config,

        [EnumMember]
        ConfigOrExisting,

        [EnumMember]
        ExistingOrConfig,

        [EnumMember]
        Existing,

        [EnumMember]
        Empty
    }
}
