/*
 * Empty data contract returned when a lecturer is assigned; it adds nothing to ResponseBase.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class AssignLecturerResponse : ResponseBase { }
}
