/*
 * Optional item type with a single member, Default, which is the zero value.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum OptionalItemType
{
    [EnumMember]
    Default
}
