/*
 * Request and empty response for /config/template/sql/reset; neither type adds members to its base
 * class.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Return specific sql template")]
    [Route("/config/template/sql/reset")]
    [DataContract]
    public class ResetSqlTemplatesCache : RequestBase<ResetSqlTemplatesCacheResponse>
    {
    }

    [DataContract]
    public class ResetSqlTemplatesCacheResponse : ResponseBase
    {
    }
}
