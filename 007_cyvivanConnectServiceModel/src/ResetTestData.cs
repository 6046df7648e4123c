using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Reset test data in database (deletes all users whose last name starts with 'MUSTER')
    /// </summary>
    [Api("Reset test data in database (deletes all users whose last name starts with 'MUSTER'")]
    [Route("/admin/resettestdata")]
    [DataContract]
    public class ResetTestdata : RequestBase<PingResponse>
    {
    }

    /// <summary>
    /// Carries no data beyond what ResponseBase provides.
    /// </summary>
    [DataContract]
    public class ResetTestdataResponse : ResponseBase
    {
    }
}
