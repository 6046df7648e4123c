/*
 * Two title-splitting targets, ToSubTitle (0) and ToSubTitleAndContentPost (1).
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum SplitTitleStrategy
{
    [EnumMember]
    ToSubTitle = 0,

    [EnumMember]
    ToSubTitleAndContentPost = 1
}
