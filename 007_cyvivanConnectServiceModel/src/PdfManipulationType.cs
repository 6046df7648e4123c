/*
 * PDF operations for data contracts: background, append or rotate, numbered 0 to 2.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum PdfManipulationType
{
    [EnumMember]
    background,

    [EnumMember]
    append,

    [EnumMember]
    rotate
}
