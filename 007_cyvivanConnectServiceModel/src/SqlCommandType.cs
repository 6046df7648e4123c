using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

/// <summary>
/// Bit-coded: Prescript 3 = 1 + 2 and Postscript 5 = 1 + 4 both include the NonQuery bit.
/// </summary>
[DataContract]
public enum SqlCommandType
{
    [EnumMember]
    Query = 0,

    [EnumMember]
    NonQuery = 1,

    [EnumMember]
    Prescript = 3,

    [EnumMember]
    Postscript = 5,

    /// <summary>
    /// Variable uses bit 16 alone.
    /// </summary>
    [EnumMember]
    Variable = 16,

    /// <summary>
    /// Trigger = 1 + 8, a non-query like Prescript and Postscript.
    /// </summary>
    [EnumMember]
    Trigger = 9
}
