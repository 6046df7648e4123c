/*
 * Abstract generic request base that extends RequestBase<T> with a username and password, both
 * marked as required string members in the ServiceStack API metadata.
 */
namespace cyvivan.Connect.ServiceModel
{
    using System.Runtime.Serialization;

	using ServiceStack;

	/// <summary>
	/// RpcBase plus credentials
	/// </summary>
	[Api("Base class for rpc calls to api")]
    public abstract class ApiRpcRequestBase<T> :
        RequestBase<T> 		
	{
        [DataMember]
		[ApiMember(Name = "Username", IsRequired = true, Description = "Beschreibung", DataType = "string")]
        public string Username { get; set; }

        [DataMember]
		[ApiMember(Name = "Password", IsRequired = true, Description = "Beschreibung", DataType = "string")]
        public string Password { get; set; }
    }
}
