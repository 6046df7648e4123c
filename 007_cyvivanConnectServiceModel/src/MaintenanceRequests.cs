/*
 * Declares the bulk-mail job request, its test-run options, a response with mail and error counts,
 * and a per-recipient result record. SendBulkMails names an SQL template and a mail template, a
 * cron schedule, and optional filters and parameters. It is exposed on an HTTP route and on the
 * "etc" queue.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel {

    [Api("Send bulk mails (e.g. newsletter, notification...)")]
    [Route("/admin/email/bulk")]
    [DataContract]
    [MqRequest("etc")]
    public class SendBulkMails : RequestBase<SendBulkMailsResponse>
    {
        [DataMember]
        [ApiMember(Name = "Name", IsRequired = true, Description = "Name", DataType = "string")]
        public string Name { get; set; }

        [DataMember]
        [ApiMember(Name = "Description", IsRequired = true, Description = "Description", DataType = "string")]
        public string Description { get; set; }

        [DataMember]
        [ApiMember(Name = "SqlTemplate", IsRequired = true, Description = "Name of sql template", DataType = "string")]
        public string SqlTemplate { get; set; }

        [DataMember]
        [ApiMember(Name = "MailTemplate", IsRequired = true, Description = "Name of mail template", DataType = "string")]
        public string MailTemplate { get; set; }

        [DataMember]
        [ApiMember(Name = "ValidationScript", IsRequired = false, Description = "Name of custom c# script to perform validation", DataType = "string")]
        public string ValidationScript { get; set; }

        [DataMember]
        [ApiMember(Name = "CronExpression", IsRequired = true, Description = "Cron expression to set execution times. Job will be execute only once if cron expression is missing or invalid.", DataType = "string")]
        public string CronExpression { get; set; }

        [DataMember]
        [ApiMember(Name = "NoBulkLog", IsRequired = true, Description = "Do not send protocol", DataType = "bool")]
        public bool NoBulkLog { get; set; }

        /// <summary>
        /// Nullable, so it has three states. Under the documented rule, null and true both mean
        /// active, and only false turns the job off.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Enabled", IsRequired = false, Description = "Is bulk notification active? 'Null' will be treated as 'true'", DataType = "bool?")]
        public bool? Enabled { get; set; }

        [DataMember]
        public Dictionary<string, object> SqlParams{ get; set; }

        [DataMember]
        public Dictionary<string, object> AdditionalMailContext { get; set; }

        /// <summary>
        /// TestRun and the Limit below sit beside TestRunOptions, which has its own Limit. This
        /// class does not decide which one applies when both are set.
        /// </summary>
        [DataMember]
        public bool TestRun { get; set; }

        [DataMember]
        public int? Limit { get; set; }

        [DataMember]
        [ApiMember(Name = "TestRunOptions", IsRequired = false, Description = "Options for test run", DataType = "BulkTestRunOptions")]
        public BulkTestRunOptions TestRunOptions { get; set; }

        [DataMember]
        [ApiMember(Name = "SqlFilters", IsRequired = true, Description = "List of filters to constraint sql query", DataType = "List<ReportFilter>")]
        public List<ReportFilter> SqlFilters { get; set; }

        /// <summary>
        /// Builds a label from the literal text "{0}" plus the description when there is one.
        /// Description "Weekly news" gives "{0} - Weekly news", and a null or empty description
        /// gives just "{0}". Name is not part of the result.
        /// </summary>
        public override string ToString()
        {
            return "{0}" + (Description.IsNullOrEmpty() ? string.Empty : " - " + Description);
        }
    }

    /// <summary>
    /// Plain class with no DataContract attributes, reached through SendBulkMails.TestRunOptions.
    /// Every member is optional, and Limit is nullable.
    /// </summary>
    public class BulkTestRunOptions
    {
        public int? Limit { get; set; }

        public string MailTo { get; set; }

        public string PushEndpointUrl { get; set; }

        public string PushPublicKey { get; set; }

        public string PushAuth { get; set; }
    }

    /// <summary>
    /// Both counts are non-nullable ints, so a response that leaves them unset reads as 0.
    /// </summary>
    [DataContract]
    public class SendBulkMailsResponse : ResponseBase
    {
        [DataMember]
        [ApiMember(Name = "Count", IsRequired = true, Description = "Number of mails", DataType = "int")]
        public int Count { get; set; }

        [DataMember]
        [ApiMember(Name = "Errors", IsRequired = true, Description = "Number of errors", DataType = "int")]
        public int Errors { get; set; }
    }


    /// <summary>
    /// Holds one outcome per processed item: the data context id and description, the recipient, an
    /// error flag and a note. No other type in this file refers to it.
    /// </summary>
    public class BulkResponseDetails {

        public long? DataContextId { get; set; }

        public string DataContextDescription { get; set; }

        public string Recipient { get; set; }

        public bool Error { get; set; }

        public string Note { get; set; }
    }
}
