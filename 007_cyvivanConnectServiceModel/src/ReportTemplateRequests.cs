/*
 * Declares the request/response contracts for report templates and their files: list all, get one,
 * save one, delete one. Each request derives from RequestBase<TResponse> and is tagged
 * MqRequest("maintenance", ...). Each has a bare route and a route binding {Culture} plus an
 * identifier. Template get and delete, and file get, key on ReportId, while file delete and
 * template save key on Name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    [Api("Return list of all report templates")]
    [Route("/config/template/report/files/all")]
    [Route("/config/template/report/files/all/{Culture}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class AllReportFiles : RequestBase<AllReportFilesResponse>
    {

    }


    [DataContract]
    public class AllReportFilesResponse
    {
        /// <summary>
        /// File names only, unlike AllReportTemplates, which returns full InternalReport objects.
        /// </summary>
        [DataMember]
        public List<string> Files { get; set; }
    }


    [DataContract]
    [Api("Return list of all report templates")]
    [Route("/config/template/report/all")]
    [Route("/config/template/report/all/{Culture}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class AllReportTemplates : RequestBase<AllReportTemplatesResponse>
    {

    }


    [DataContract]
    public class AllReportTemplatesResponse
    {
        [DataMember]
        public List<InternalReport> Templates { get; set; }
    }


    [DataContract]
    [Api("Delete specific report template")]
    [Route("/config/template/report/files/delete")]
    [Route("/config/template/report/files/delete/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class DeleteReportFile : RequestBase<DeleteReportFileResponse>
    {
        /// <summary>
        /// Bound from the {Name} path segment on the longer route.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }


    [DataContract]
    public class DeleteReportFileResponse
    {

    }


    /// <summary>
    /// The routes bind ReportId from the path.
    /// </summary>
    [DataContract]
    [Api("Delete specific report template")]
    [Route("/config/template/report/delete")]
    [Route("/config/template/report/delete/{Culture}/{ReportId}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class DeleteReportTemplate : RequestBase<DeleteReportTemplateResponse>
    {
        [DataMember]
        public string ReportId { get; set; }
    }


    [DataContract]
    public class DeleteReportTemplateResponse
    {

    }
    

    [DataContract]
    [Api("Return specific report template")]
    [Route("/config/template/report/files")]    
    [Route("/config/template/report/files/{Culture}/{ReportId}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class GetReportFiles : RequestBase<GetReportFilesResponse>
    {
        /// <summary>
        /// The id is the only member sent; the routes bind it from the path.
        /// </summary>
        [DataMember]
        public string ReportId { get; set; }
    }


    [DataContract]
    public class GetReportFilesResponse
    {
        /// <summary>
        /// Content64 is string-typed, so file bytes travel as text.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Content64 { get; set; }

    }


    [DataContract]
    [Api("Return specific report template")]
    [Route("/config/template/report")]    
    [Route("/config/template/report/{Culture}/{ReportId}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class GetReportTemplate : RequestBase<GetReportTemplateResponse>
    {
        /// <summary>
        /// As with GetReportFiles, the routes bind the id from the path.
        /// </summary>
        [DataMember]
        public string ReportId { get; set; }
    }

    
    [DataContract]
    public class GetReportTemplateResponse
    {
        /// <summary>
        /// The same InternalReport type that SetReportTemplate sends, so a fetched template can be
        /// edited and posted back.
        /// </summary>
        [DataMember]
        public InternalReport Template { get; set; }
    }

    /// <summary>
    /// On the longer route Name comes from the path, while Template, having no path segment, comes
    /// in the body.
    /// </summary>
    [DataContract]
    [Api("Save report template")]
    [Route("/config/template/report/set")]
    [Route("/config/template/report/set/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class SetReportTemplate : RequestBase<SetReportTemplateResponse>
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public InternalReport Template { get; set; }

    }
    

    [DataContract]
    public class SetReportTemplateResponse
    {
        
    }
}
