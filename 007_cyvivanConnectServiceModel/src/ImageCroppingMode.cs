/*
 * Image cropping choice for data contracts: None (0) or Squared (1).
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum ImageCroppingMode
{
    [EnumMember]
    None,
    [EnumMember]
    Squared
}
