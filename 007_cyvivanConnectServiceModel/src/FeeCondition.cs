using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Determines which conditions have to be met such that the fee is due.
    /// </summary>
    [DataContract]
    public enum FeeCondition
    {
        /// <summary>
        /// No special condition is needed. 
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// The customer fee group is the same as the reference fee group 
        /// (Usually the reference fee group is the the fee group that was provided by the user)
        /// </summary>
        [EnumMember]
        Internal = 1,

        /// <summary>
        /// The customer fee group is not the same as the reference fee group 
        /// (Usually the reference fee group is the the fee group that was provided by the user)
        /// </summary>
        [EnumMember]
        Optional = 2,

        /// <summary>
        /// If course canceled
        /// </summary>
        [EnumMember]
        Cancellation = 4,

        /// <summary>
        /// If billing type is: 'bank transfer'
        /// </summary>
        [EnumMember]
        BankTransfer = 16,

        /// <summary>
        /// Must be a child
        /// </summary>
        [EnumMember]
        Child = 256,
        
        /// <summary>
        /// Must be a child without siblings attending but same course
        /// </summary>
        [EnumMember]
        FirstChild = 768,

        /// <summary>
        /// The values look like bit flags, but there is no Flags attribute. FirstChild is 768,
        /// which is 256 plus 512, so it contains the Child bit. A test (x &amp; Child) == Child is
        /// therefore also true for FirstChild. OnlineOnly (1024) and Variation (2048) are single
        /// bits.
        /// </summary>
        [EnumMember]
        OnlineOnly = 1024,

        /// <summary>
        /// If fee is a variation fee
        /// </summary>
        [EnumMember]
        Variation = 2048,

        /// <summary>
        /// Only due when paying by credit card
        /// </summary>
        [EnumMember]
        Overbooking = 4096,

        /// <summary>
        /// If the booking has children (fees for further children)
        /// </summary>
        [EnumMember]
        WhenHasChildren = 8192,

        /// <summary>
        /// If the booking has several children
        /// </summary>
        [EnumMember]
        WhenHasManyChildren = 16384
    }
}
