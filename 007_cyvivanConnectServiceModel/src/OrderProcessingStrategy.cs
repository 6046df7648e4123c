/*
 * Order processing strategy: Default (0) or PrivoriaXmlFile (1).
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum OrderProcessingStrategy
{
    [EnumMember]
    Default = 0,

    [EnumMember]
    PrivoriaXmlFile = 1
}
