/*
 * Request and empty response for the /admin/cleanup route; neither type adds members to its base
 * class.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Clean up files in temp dir")]
    [Route("/admin/cleanup")]
    [DataContract]
    public class CleanUpTempDir : RequestBase<CleanUpTempDirResponse>
    {
    }

    public class CleanUpTempDirResponse : ResponseBase
    {
    }
}
