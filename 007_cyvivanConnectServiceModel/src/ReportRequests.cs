/*
 * Declares the report contracts: GetReport and GetAvailableReports read one report or the list of
 * reports for a role, while PrintLecturerReport and PrintReport ask for a rendered file and both
 * reply with PrintReportResponse. Every request derives from AuthenticatedRequest and carries the
 * same MqRequest settings for the "reports" queue (not durable, ttl 60000, prefetch 5); only the
 * two Get requests declare HTTP routes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// ServiceStack binds ReportId from the {ReportId} route segment, so /useraccounts/reports/abc
    /// sets ReportId to "abc".
    /// </summary>
    [Api("Request report")]
    [Route("/useraccounts/reports/{ReportId}")]
    [DataContract]
    [MqRequest("reports", durable: false, ttl: 60000, prefetchCount: 5)]
    public class GetReport : AuthenticatedRequest<GetReportResponse>
    {
        [DataMember]
        public UserAccountRole Role { get; set; }
        
        [DataMember]
        [ApiMember(Name = "ReportId", IsRequired = true, Description = "Beschreibung", DataType = "string")]
        public string ReportId { get; set; }
    }

    [DataContract]
    public class GetReportResponse : ResponseBase
    {
        [DataMember]
        public Report Report { get; set; }
    }

    [Api("Request list of available reports")]
    [Route("/useraccounts/reports")]
    [DataContract]
    [MqRequest("reports", durable: false, ttl: 60000, prefetchCount: 5)]
    public class GetAvailableReports : AuthenticatedRequest<GetAvailableReportsResponse>
    {
        [DataMember]
        public UserAccountRole Role { get; set; }
    }

    [DataContract]
    public class GetAvailableReportsResponse : ResponseBase
    {
        [DataMember]
        public List<Report> Reports { get; set; }
    }

    /// <summary>
    /// Has no Route attribute; the report is chosen by ReportId, with UserAccountId and CourseId as
    /// its inputs.
    /// </summary>
    [Api("Print report for given course and lecturer")]
    [DataContract]
    [MqRequest("reports", durable: false, ttl: 60000, prefetchCount: 5)]
    public class PrintLecturerReport : AuthenticatedRequest<PrintReportResponse>
    {
        [DataMember]
        public string ReportId { get; set; }

        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public GlobalId CourseId { get; set; }

        [DataMember]
        [ApiMember(Name = "OutputType", IsRequired = true, Description = "Format of result file (e.g. pdf, xlsx)", DataType = "ReportFormatEnum")]
        public ReportOutputType OutputType { get; set; }
    }

    [Api("Print report for given filters.")]
    [DataContract]
    [MqRequest("reports", durable: false, ttl: 60000, prefetchCount: 5)]
    public class PrintReport : AuthenticatedRequest<PrintReportResponse>
    {
        /// <summary>
        /// Sends a whole Report object instead of an id, so the filters travel inside it.
        /// </summary>
        [DataMember]
        public Report Report { get; set; }

        [DataMember]
        [ApiMember(Name = "OutputType", IsRequired = true, Description = "Format of result file (e.g. pdf, xlsx)", DataType = "ReportOutputType")]
        public ReportOutputType OutputType { get; set; }
    }
}
