/*
 * Unit an age is given in: Years (0) or Months (1).
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum UnitOfAge
{
    [EnumMember]
    Years,

    [EnumMember]
    Months
}
