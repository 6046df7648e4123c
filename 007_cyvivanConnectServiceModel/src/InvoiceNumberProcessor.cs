using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

/// <summary>
/// Stored values are explicit so they stay stable.
/// </summary>
[DataContract]
public enum InvoiceNumberProcessor
{
    [EnumMember]
    None = 0,

    [EnumMember]
    Mod11 = 1,

    // Note: Keep the following entries in sync with cyvivanVerimpl.cs !!!
    [EnumMember]
    Disable = 2, // Reason: Keep for backwards compatibility!

    /// <summary>
    /// Value 3 follows the existing entries; do not reuse 2.
    /// </summary>
    [EnumMember]
    Mod11B = 3
}
