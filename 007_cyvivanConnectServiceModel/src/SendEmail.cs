/*
 * Mail job record that serves both as a one-way request (IReturnVoid) on /admin/email/send and as
 * an OrmLite table row under the alias ITEM_JOBS_MAIL. It carries what a renderer needs, which is
 * a template name, a culture and a typed data context. It also holds fields for the outcome:
 * received and processed times, a success flag and a status. Members marked both [Ignore] and
 * [IgnoreDataMember] exist only in memory and are neither stored nor sent.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Sends the given mail.
    /// </summary>
    [Api("Send email. FOR INTERNAL USE ONLY!!!")]
    [Route("/admin/email/send")]
    [DataContract]
    [MqRequest("etc")]
    [Alias("ITEM_JOBS_MAIL")]
    public class SendEmail : IReturnVoid, IHasContextId, IHasDueDate, IHasId<int>, IHasCulture, INotificationContent
    {
        /// <summary>
        /// Explicit mail message id
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Id", DataType = "int", Description = "MessageId", IsRequired = true)]
        [AutoIncrement]
        public int Id { get; set; }

        [DataMember]
        [ApiMember(Name = "TemplateName", DataType = "string", Description = "Template name", IsRequired = true)]
        public string TemplateName { get; set; }

        /// <summary>
        /// The value is stored in a CHAR(5) column named CultureName, so a culture name must fit in
        /// five characters; for example, de-DE uses exactly five.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Culture", DataType = "string", Description = "Culture name", IsRequired = true)]
        [CustomField("CHAR(5)")]
        [Alias("CultureName")]
        public string Culture { get; set; }

        /// <summary>
        /// DataContext is typed object, so DataContextType is the only field on the record that
        /// names the type of the context.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DataContextType", DataType = "type", Description = "Type of data context for mail generation", IsRequired = true)]
        [CustomField("VARCHAR(250)")]
        public Type DataContextType { get; set; }

        [DataMember]
        [ApiMember(Name = "DataContext", DataType = "object", Description = "Data context for mail generation", IsRequired = true)]
        [CustomField("VARCHAR(MAX)")]
        public object DataContext { get; set; }


        /// <summary>
        /// ProcessedAt and ReceivedAt are nullable, so null means that step has not been recorded.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ProcessedAt", DataType = "DateTime", Description = "This email was processed at this time.", IsRequired = true)]
        public DateTime? ProcessedAt { get; set; }


        [DataMember]
        [ApiMember(Name = "ReceivedAt", DataType = "DateTime", Description = "This email was recieved at this time.", IsRequired = true)]
        public DateTime? ReceivedAt { get; set; }

        /// <summary>
        /// Success is a plain bool, so a new record starts as false until it is set.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Success", DataType = "bool", Description = "Has email been sent successfully?", IsRequired = true)]
        public bool Success { get; set; }

        [DataMember]
        [ApiMember(Name = "Status", DataType = "string", Description = "Status of message", IsRequired = true)]
        public string Status { get; set; }

        [DataMember]
        [ApiMember(Name = "DataContextId", DataType = "long", Description = "DataContextId", IsRequired = true)]
        public long DataContextId { get; set; }

        [DataMember]
        [ApiMember(Name = "Internal", DataType = "boolean", Description = "Is internal notification?", IsRequired = true)]
        public bool Internal { get; set; }


        [DataMember]
        [ApiMember(Name = "Condition", IsRequired = false, Description = "Condition for sending mail", DataType = "SendCondition")]
        public SendCondition Condition { get; set; }

        [DataMember]
        [ApiMember(Name = "UseBulkSender", IsRequired = true, Description = "Use bulk sender", DataType = "bool")]
        public bool UseBulkSender { get; set; }

        /// <summary>
        /// Priority, DueDate and IsLastAttempt exist only in memory: [Ignore] keeps them out of the
        /// table, and [IgnoreDataMember] keeps them out of serialized messages.
        /// </summary>
        [IgnoreDataMember]
        [Ignore]
        public byte? Priority { get; set; }

        [IgnoreDataMember]
        [Ignore]
        public DateTime? DueDate { get; set; }

        [IgnoreDataMember]
        [Ignore]
        public bool? IsLastAttempt { get; set; }

        /// <summary>
        /// Sid is Id as text; with [AutoIncrement], Id is 0 before insert, so Sid reads "0" until
        /// the database assigns a number.
        /// </summary>
        [IgnoreDataMember]
        [Ignore]
        public string Sid { get { return Id.ToString(); } }
    }
}
