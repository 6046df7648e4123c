/*
 * Data contract pairing a global user id with an alias name, both required according to the API
 * metadata; serializers create it through the parameterless constructor.
 */
using ServiceStack;
using System.Runtime.Serialization;


namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class UserAlias
    {
        [DataMember]
        [ApiMember(Name = "UserId", IsRequired = true, Description = "Global User ID",
        DataType = nameof(GlobalId))]
        public GlobalId UserId { get; set; }


        [DataMember]
        [ApiMember(Name = "Alias", IsRequired = true, Description = "User Alias",
        DataType = "string")]
        public string Alias { get; set; }

        public UserAlias()
        {
        }
    }

}
