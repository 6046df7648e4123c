/*
 * How a save is applied: Direct (0) or Moderated (1).
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum SaveMode
{
    [EnumMember]
    Direct,

    [EnumMember]
    Moderated
}
