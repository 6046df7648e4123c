using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Determines the cancellation behavior
    /// </summary>
    [DataContract]
    public enum CancellationMode
    {
        /// <summary>
        /// Neither withdrawn nor cancelled possible 
        /// </summary>
        [EnumMember]
        None,

        /// <summary>
        /// No 'Cancellation'-Fee
        /// </summary>
        [EnumMember]
        Withdrawable,

        /// <summary>
        /// Offline-Withdrawn is not possible
        /// </summary>
        [EnumMember]
        OfflineWithdrawable,

        /// <summary>
        /// With 'Cancellation'-Fee
        /// </summary>
        [EnumMember]
        Cancelable,
        /// <summary>
        /// Offline-Cancellation is not possible
        /// </summary>
        [EnumMember]
        OfflineCancelable,

        /// <summary>
        /// e.g. in case of a confirmation message changes in the registration are not possible anymore.
        /// </summary>
        [EnumMember]
        NotAllowed

    }
}
