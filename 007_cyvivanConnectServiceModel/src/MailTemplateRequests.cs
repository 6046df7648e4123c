/*
 * Declares the contracts for managing mail reports, mail files, mail variables and mail templates
 * through list, read, write and delete requests. Each request derives from RequestBase<TResponse>,
 * which ties it to its response class. Each also has a bare route plus one that binds {Culture}
 * and {Name} from the path, except PostMailFile and SetMailVariable, which have a single route
 * each. File content travels as the string Content64, which PostMailFile documents as Base64.
 * Every request is tagged MqRequest with "maintenance" except PostMailFile, which uses "etc".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Declares no members; a request is set apart only by the route it matches and any {Culture}
    /// path value.
    /// </summary>
    [DataContract]
    [Api("Return list of all mail templates")]
    [Route("/config/template/mailreports/all")]
    [Route("/config/template/mailreports/all/{Culture}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class AllMailReports : RequestBase<AllMailReportsResponse>
    {

    }


    [DataContract]
    public class AllMailReportsResponse
    {
        [DataMember]
        public List<MailReport> MailReports { get; set; }
    }

    [DataContract]
    [Api("Return list of all mail templates")]
    [Route("/config/template/mail/files/all")]
    [Route("/config/template/mail/files/all/{Culture}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class AllMailFiles : RequestBase<AllMailFilesResponse>
    {

    }


    [DataContract]
    public class AllMailFilesResponse
    {
        /// <summary>
        /// Only names are returned; GetMailFiles fetches one file's content.
        /// </summary>
        [DataMember]
        public List<string> FileNames { get; set; }
    }

    [DataContract]
    [Api("Return list of all mail variables")]
    [Route("/config/variable/mail/all")]
    [Route("/config/variable/mail/all/{Culture}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class AllMailVariables : RequestBase<AllMailVariablesResponse>
    {

    }


    [DataContract]
    public class AllMailVariablesResponse
    {
        [DataMember]
        public List<MailVariable> Variables { get; set; }
    }

    /// <summary>
    /// Name is bound from the last path segment, e.g.
    /// /config/template/mailreport/delete/{Culture}/Invoice yields Name = "Invoice".
    /// </summary>
    [DataContract]
    [Api("Deletes specific mail template")]
    [Route("/config/template/mailreport/delete")]
    [Route("/config/template/mailreport/delete/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class DeleteMailReport : RequestBase<DeleteMailReportResponse>
    {
        [DataMember]
        public string Name { get; set; }
    }
    

    [DataContract]
    public class DeleteMailReportResponse : ResponseBase
    {

    }


    [DataContract]
    [Api("Deletes specific mail template")]
    [Route("/config/variable/mail/files/delete")]
    [Route("/config/variable/mail/files/delete/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class DeleteMailFile : RequestBase<DeleteMailFileResponse>
    {
        [DataMember]
        public string Name { get; set; }
    }
    

    [DataContract]
    public class DeleteMailFileResponse
    {

    }


    [DataContract]
    [Api("Deletes specific mail template")]
    [Route("/config/variable/mail/delete")]
    [Route("/config/variable/mail/delete/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class DeleteMailVariable : RequestBase<DeleteMailVariableResponse>
    {
        [DataMember]
        public string Name { get; set; }
    }


    [DataContract]
    public class DeleteMailVariableResponse
    {

    }


    [DataContract]
    [Api("Deletes specific mail template")]
    [Route("/config/template/mail/delete")]
    [Route("/config/template/mail/delete/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class DeleteMailTemplate : RequestBase<DeleteMailTemplateResponse>
    {
        [DataMember]
        public string Name { get; set; }
    }


    [DataContract]
    public class DeleteMailTemplateResponse
    {

    }
    

    [DataContract]
    [Api("Return specific mail template")]
    [Route("/config/template/mailreport")]
    [Route("/config/template/mailreport/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class GetMailReport : RequestBase<GetMailReportResponse>
    {
        [DataMember]
        public string Name { get; set; }
    }

    
    /// <summary>
    /// The report comes back as one string, the same shape SetMailReport sends in Report.
    /// </summary>
    [DataContract]
    public class GetMailReportResponse
    {
        [DataMember]
        public string MailReport { get; set; }
    }


    [DataContract]
    [Api("Return specific mail template")]
    [Route("/config/template/mail/files")]
    [Route("/config/template/mail/files/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class GetMailFiles : RequestBase<GetMailFilesResponse>
    {
        [DataMember]
        public string Name { get; set; }
    }


    /// <summary>
    /// Returns a file name with its content as text in Content64, the same pair of fields
    /// PostMailFile sends.
    /// </summary>
    [DataContract]
    public class GetMailFilesResponse
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Content64 { get; set; }
    }
    

    /// <summary>
    /// A single route with no path variables, so FileName and Content64 must come from the body or
    /// query string; ApiMember marks both required.
    /// </summary>
    [DataContract]
    [Api("Beschreibung")]
    [Route("/postmailfile")]
    [MqRequest("etc", false, 15000, 5)]
    public class PostMailFile : RequestBase<PostMailFileResponse>
    {
        [DataMember]
        [ApiMember(Name = "FileName", Description = "Name of the File", DataType = "String", IsRequired = true)]
        public string FileName { get; set; }

        [DataMember]
        [ApiMember(Name = "Content64", Description = "Base64 Coded file content", DataType = "String", IsRequired = true)]
        public string Content64 { get; set; }
    }

    [DataContract]
    public class PostMailFileResponse : ResponseBase
    {
        
    }

    [DataContract]
    [Api("Save mail template")]
    [Route("/config/template/mailreport/set")]
    [Route("/config/template/mailreport/set/{Culture}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class SetMailReport : RequestBase<SetMailReportResponse>
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Report { get; set; }
    }
    

    [DataContract]
    public class SetMailReportResponse
    {
        
    }


    /// <summary>
    /// Only a bare route, so the variable and the action both arrive in the body.
    /// </summary>
    [DataContract]
    [Api("Save mail variable")]
    [Route("/config/variable/mail/set")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class SetMailVariable : RequestBase<SetMailVariableResponse>
    {
        /// <summary>
        /// The whole MailVariable object is sent, together with a DbChangeAction in the same
        /// request.
        /// </summary>
        [DataMember]
        public MailVariable Variable { get; set; }
        
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }
    }
    

    [DataContract]
    public class SetMailVariableResponse
    {
        
    }

}
