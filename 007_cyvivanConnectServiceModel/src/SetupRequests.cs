/*
 * Declares administrative and maintenance requests with their responses, grouped by region. The
 * regions cover database clean-up, pruning old mail contexts, running an ad-hoc SQL statement, a
 * bank-data correction, saving SQL templates, saving state, FlushCash, mail and order statistics,
 * erroneous orders, validation errors, log download, resending or marking mails, log level, and
 * newsletter subscription. Each request names its response type through its generic base class.
 * Route and MqRequest attributes expose most of them over HTTP and on the "etc" or "maintenance"
 * queue. The types only hold data; apart from one property initializer they contain no logic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel {

    #region CleanUp-Requests

        /// <summary>
        /// Carries no parameters; its route, its "etc" queue and its response type are all it
        /// declares.
        /// </summary>
        [Api("Clean up database (like corrupt web logins, etc). Should run once a week.")]
        [Route("/admin/cleanup/db")]
        [DataContract]
        [MqRequest("etc")]
        public class CleanUpDatabase : RequestBase<CleanUpDatabaseResponse>
        {
        }

		/// <summary>
		/// Counts are reported separately for web logins and for lecturer logins, each with removed
		/// logins plus removed and created contact entries.
		/// </summary>
		[DataContract]
		public class CleanUpDatabaseResponse : ResponseBase
		{
			[DataMember]
			[ApiMember(Name = "RemovedLogins", IsRequired = true, Description = "No of removed web logins", DataType = "int")]
			public int RemovedLogins { get; set; }

			[DataMember]
			[ApiMember(Name = "RemovedContactEntries", IsRequired = true, Description = "No. of removed contact entries", DataType = "int")]
			public int RemovedContactEntries { get; set; }

			[DataMember]
			[ApiMember(Name = "CreatedContactEntries", IsRequired = true, Description = "No. of created contact entries.", DataType = "int")]
			public int CreatedContactEntries { get; set; }

			[DataMember]
			[ApiMember(Name = "RemovedLecturerLogins", IsRequired = true, Description = "No of removed lecturer logins", DataType = "int")]
			public int RemovedLecturerLogins { get; set; }

			[DataMember]
			[ApiMember(Name = "RemovedLecturerContactEntries", IsRequired = true, Description = "No. of removed lecturer contact entries", DataType = "int")]
			public int RemovedLecturerContactEntries { get; set; }

			[DataMember]
			[ApiMember(Name = "CreatedLecturerContactEntries", IsRequired = true, Description = "No. of created lecturer contact entries.", DataType = "int")]
			public int CreatedLecturerContactEntries { get; set; }

			[DataMember]
			[ApiMember(Name = "RemovedDoiEntries", IsRequired = true, Description = "No. of removed doi records", DataType = "int")]
			public int RemovedDoiEntries { get; set; }

			/// <summary>
			/// Serialized as ScriptOk while its API documentation lists it as ScriptExecuted. Being
			/// nullable, it can be true, false or unset.
			/// </summary>
			[DataMember]
			[ApiMember(Name = "ScriptExecuted", IsRequired = true, Description = "Custom maintenance script was executed successfully?", DataType = "bool")]
			public bool? ScriptOk { get; set; }
		}

		[Api("Clear all mail contexts older than n months in order to reduce database size.")]
		[Route("/admin/clearMailContexts")]
		[DataContract]
		[MqRequest("etc")]
		public class ClearMailContext : RequestBase<ClearMailContextResponse>
		{
			/// <summary>
			/// A non-nullable int, so a request that omits it binds as 0.
			/// </summary>
			[DataMember]
			[ApiMember(Name = "Months", IsRequired = true, Description = "Number of months to keep datacontext. Datacontext for older records will be set to NULL.", DataType = "int")]
			public int Months { get; set; }
		}

		[DataContract]
		public class ClearMailContextResponse : ResponseBase
		{
			[DataMember]
			[ApiMember(Name = "Count", IsRequired = true, Description = "No. of updated records", DataType = "int")]
			public int Count { get; set; }
		}
	#endregion

	#region ExecuteQuery-Requests

		/// <summary>
		/// Derives from AuthenticatedRequest, unlike the other requests in this file, which derive
		/// from RequestBase.
		/// </summary>
		[Api("Execute custom query")]
		[Route("/admin/execute/query")]
		[DataContract]
		[MqRequest("etc")]
		public class ExecuteCustomQuery : AuthenticatedRequest<ExecuteCustomQueryResponse>
		{
			[DataMember]
			[ApiMember(Name = "Statement", IsRequired = true, Description = "Sql query", DataType = "string")]
			public string Statement { get; set; }
		}

		/// <summary>
		/// Carries two result shapes: the legacy Results list, marked obsolete, and the structured
		/// Tables list.
		/// </summary>
		[DataContract]
		public class ExecuteCustomQueryResponse : ResponseBase
		{
			/// <summary>
			/// Instead of IDictionary because ther are some serialization issues across different ServiceStack versions
			/// </summary>
			[DataMember]
			[System.Obsolete("Legacy")]
			public List<object> Results { get; set; }

			/// <summary>
			/// Structured result: one TableDto per result table, each with column descriptions and
			/// row values.
			/// </summary>
			[DataMember]
			public List<TableDto> Tables { get; set; }
		}

		/// <summary>
		/// Instead of IDictionary because ther are some serialization issues across different ServiceStack versions
		/// </summary>
		public class ColumnDto
		{
			public string Name { get; set; }
			public int Index { get; set; }
			/// <summary>
			/// Held as a string rather than a Type, so it serializes as plain text.
			/// </summary>
			public string TypeName { get; set; }
		}
		/// <summary>
		/// Instead of IDictionary because ther are some serialization issues across different ServiceStack versions
		/// </summary>
		public class TableDto
		{
			public int Index { get; set; }
			public string Name { get; set; }
			public List<ColumnDto> Columns { get; set; }
			/// <summary>
			/// Each row is an untyped object array whose values carry no names or types of their
			/// own, so Columns is where names and type names appear.
			/// </summary>
			public List<object[]> Rows { get; set; }
		}
	#endregion

	#region OneTimeRequests

		/// <summary>
		/// Unlike most requests in this file, it has only a route, no MqRequest attribute and no
		/// members.
		/// </summary>
		[Api("Fix order records with corrupt bankdata (ID=0) (temporary fix!!!)")]
		[Route("/admin/bankdata/fix")]
		[DataContract]
		public class FixCorruptBankData : RequestBase<AcceptPaymentResponse>
		{
		}

		/// <summary>
		/// Three counts: bank accounts already present, bank accounts created, and errors.
		/// </summary>
		[Api("")]
		[DataContract]
		public class FixCorruptBankDataResponse : ResponseBase
		{
			[DataMember]
			public int ExistingBankAccountsCount { get; set; }

			[DataMember]
			public int BankAccountsCreatedCount { get; set; }

			[DataMember]
			public int Errors { get; set; }

		}
	#endregion

	#region SaveSqlTemplate-Requests

		[Api("Save sql template")]
		[Route("/config/template/sql/set")]
		[DataContract]
		[MqRequest("maintenance")]
		public class SetSqlTemplate : RequestBase<SetSqlTemplateResponse>
		{
			[DataMember]
			public SqlCommand SqlCommand { get; set; }

			[DataMember]
			public DbChangeAction DbChangeAction { get; set; }
		}

		[DataContract]
		public class SetSqlTemplateResponse : ResponseBase
		{
		}
	#endregion

	#region SaveConnectState-Requests
		/// <summary>
		/// Empty request on a route without MqRequest. Its response below has no DataContract
		/// attribute, unlike most responses in this file.
		/// </summary>
		[Api("Save Connect State")]
		[Route("/admin/save_state")]
		[DataContract]
		public class SaveState : RequestBase<SaveStateResponse>
		{
		}

		public class SaveStateResponse : ResponseBase
		{
		}
	#endregion

	#region FlushCash
		/// <summary>
		/// Same shape as SaveState: an empty request with a route only, and an empty response
		/// without DataContract.
		/// </summary>
		[Api("Flush cash")]
		[Route("/admin/flush_cash")]
		[DataContract]
		public class FlushCash : RequestBase<FlushCashResponse>
		{
		}

		public class FlushCashResponse : ResponseBase
		{
		}
    #endregion

    #region GetMailStats
    /// <summary>
    /// Both bounds are nullable and optional, so a request may omit either one; the class fills in
    /// no defaults.
    /// </summary>
    [Api("Get statistics for recent registration.")]
    [Route("/admin/stats/mails")]
    [DataContract]
    [MqRequest("maintenance")]
    public class GetMailStats : RequestBase<GetMailStatsResponse>
    {
      /// <summary>
      /// Start date inclusiv
      /// </summary>
      [DataMember]
      [ApiMember(Name = "From", IsRequired = false, Description = "From inclusive", DataType = "DateTime")]
      public DateTime? From { get; set; }

      /// <summary>
      /// End date inclusiv
      /// </summary>
      [DataMember]
      [ApiMember(Name = "To", IsRequired = false, Description = "To inclusive", DataType = "DateTime")]
      public DateTime? To { get; set; }
    }

    /// <summary>
    /// The counts are long rather than int, unlike the int counters of the other responses here.
    /// </summary>
    [DataContract]
    public class GetMailStatsResponse : ResponseBase
    {
      [DataMember]
      [ApiMember(Name = "Ok", IsRequired = false, Description = "Number of sent mails", DataType = "Integer")]
      public long Ok { get; set; }

      [DataMember]
      [ApiMember(Name = "Pending", IsRequired = false, Description = "Number of pending mails", DataType = "Integer")]
      public long Pending { get; set; }

      [DataMember]
      [ApiMember(Name = "Error", IsRequired = false, Description = "Number of erroneous mails", DataType = "Integer")]
      public long Error { get; set; }
    }
    #endregion

    #region GetErroneousOrders
    /// <summary>
    /// The only request here that sets prefetchCount on MqRequest, at 25. From is nullable even
    /// though its ApiMember marks it required, so an omitted value arrives as null.
    /// </summary>
    [Api("Get erroneous orders (default: of last month)")]
    [Route("/admin/errors/orders")]
    [MqRequest("maintenance", prefetchCount: 25)]
    [DataContract]
    public class GetErroneousOrders : RequestBase<GetErroneousOrdersResponse>
    {
      /// <summary>
      /// Start date inclusiv
      /// </summary>
      [DataMember]
      [ApiMember(Name = "From", IsRequired = true, Description = "Waiting period in ms: simulate costly computation", DataType = "DateTime?")]
      public DateTime? From { get; set; }
    }

    [DataContract]
    public class GetErroneousOrdersResponse : ResponseBase
    {
      [DataMember]
      public List<ExtendedOrder> Orders { get; set; }
    }
    #endregion

    #region GetValidationErrors

    /// <summary>
    /// Takes no parameters; the response is a list of ValidationErrorCode entries.
    /// </summary>
    [Api("Return list of all validation errors")]
    [Route("/admin/validationErrors")]
    [DataContract]
    [MqRequest("etc")]
    public class GetValidationErrors : RequestBase<GetValidationErrorsResponse>
    {
    }

    [DataContract]
    public class GetValidationErrorsResponse : ResponseBase
    {
      [DataMember]
      public List<ValidationErrorCode> ValidationErrors { get; set; }
    }
    #endregion

    #region GetLogs

    /// <summary>
    /// MaxFiles is nullable although marked required, so a missing limit arrives as null.
    /// </summary>
    [Api("Download zip with all log files.")]
    [Route("/logs")]
    [DataContract]
    [MqRequest("maintenance")]
    public class GetLogs : RequestBase<GetLogsResponse>
    {
      /// <summary>
      /// Limit file count
      /// </summary>
      [DataMember]
      [ApiMember(Name = "MaxFiles", IsRequired = true, Description = "Max number of files", DataType = "int?")]
      public int? MaxFiles { get; set; }
    }

    /// <summary>
    /// Returns the archive as a single string instead of a file stream, so it travels in an
    /// ordinary DTO payload alongside SendAt.
    /// </summary>
    [DataContract]
    public class GetLogsResponse : ResponseBase
    {
      /// <summary>
      /// Base 64 encoded ecnrypted string
      /// </summary>
      [DataMember]
      public string Data64 { get; set; }

      /// <summary>
      /// Time of message (user timezone)
      /// </summary>
      [DataMember]
      public DateTime SendAt { get; set; }
    }
    #endregion

    #region ResendMail

    /// <summary>
    /// The {MessageId} route placeholder fills the property from the path segment. In a request
    /// body without it, the nullable MessageId stays null.
    /// </summary>
    [Api("Resend email with given MessageId.")]
    [Route("/admin/resendmail/{MessageId}")]
    [DataContract]
    [MqRequest("maintenance")]
    public class ResendMail : RequestBase<ResendMailResponse>
    {
      [DataMember]
      [ApiMember(Name = "MessageId", IsRequired = true, Description = "MessageId", DataType = "integer")]
      public int? MessageId { get; set; }
    }

    [DataContract]
    public class ResendMailResponse : ResponseBase
    {
    }
    #endregion

    #region ReceivedMail

    /// <summary>
    /// Same shape as ResendMail: the message id comes from the route path, and the response is
    /// empty.
    /// </summary>
    [Api("Mark email as received.")]
    [Route("/admin/recievedmail/{MessageId}")]
    [DataContract]
    [MqRequest("maintenance")]
    public class ReceivedMail : RequestBase<ReceivedMailResponse>
    {
      [DataMember]
      [ApiMember(Name = "MessageId", IsRequired = true, Description = "MessageId", DataType = "integer")]
      public int? MessageId { get; set; }
    }

    [DataContract]
    public class ReceivedMailResponse : ResponseBase
    {
    }
    #endregion

    #region OrderStatisticsMail
    /// <summary>
    /// Has two routes. /admin/sendorderstats/{Interval} sets Interval from the path, while the bare
    /// route leaves Interval at the enum's default value because the property is not nullable.
    /// </summary>
    [Api("Get statistics for recent registration.")]
    [Route("/admin/sendorderstats")]
    [Route("/admin/sendorderstats/{Interval}")]
    [DataContract]
    [MqRequest("maintenance")]
    public class OrderStatisticsMail : RequestBase<OrderStatisticsMailResponse>
    {
      [DataMember]
      [ApiMember(Name = "Interval", IsRequired = true, Description = "Interval", DataType = "IntervalType")]
      public IntervalType Interval { get; set; }

    }

    [DataContract]
    public class OrderStatisticsMailResponse : ResponseBase
    {
    }
    #endregion

    #region SetLogLevel
    /// <summary>
    /// Has no custom Route attribute, unlike most requests here. LogLevel is a free string, and
    /// EnableCombitLog starts as false through its initializer, so an omitted flag leaves it off.
    /// </summary>
    [Api("Set log level")]
    [DataContract]
    [MqRequest("maintenance")]
    public class SetLogLevel : RequestBase<SetLogLevelResponse>
    {
      [DataMember]
      public string LogLevel { get; set; }

      [DataMember]
      [ApiMember(Name = "EnableCombitLog", IsRequired = false, Description = "Enables combit log", DataType = "bool")]
      public bool EnableCombitLog { get; set; } = false;
    }

    [DataContract]
    public class SetLogLevelResponse : ResponseBase
    {
    }
    #endregion

    #region SubscribeNewsletter
    /// <summary>
    /// Email is the only required member; the name, address and birth-date fields are all optional.
    /// </summary>
    [Api("Subscribe to newsletter")]
    [Route("/newsletter/subscribe")]
    [DataContract]
    [MqRequest("etc")]
    public class SubscribeNewsletter : RequestBase<SubscribeNewsletterResponse>
    {
      [DataMember]
      [ApiMember(Name = "Email", IsRequired = true, Description = "Email", DataType = "string")]
      public string Email { get; set; }

      [DataMember]
      [ApiMember(Name = "PersonId", IsRequired = false, Description = "PersonId (optional)", DataType = "GlobalId")]
      public GlobalId PersonId { get; set; }

      [DataMember]
      [ApiMember(Name = "TopicIds", IsRequired = false, Description = "List of topics which are  wanted. If empty, person will be subscriped completely.", DataType = "List<string>")]
      public List<string> TopicIds { get; set; }

      [DataMember]
      [ApiMember(Name = "InverseTopics", IsRequired = false, Description = "Inverse topic logic: Create (negative) topic instead of deleting it.", DataType = "bool")]
      public bool InverseTopics { get; set; }

      [DataMember]
      [ApiMember(Name = "FirstName", IsRequired = false, Description = "FirstName", DataType = "string")]
      public string FirstName { get; set; }

      [DataMember]
      [ApiMember(Name = "LastName", IsRequired = false, Description = "LastName", DataType = "string")]
      public string LastName { get; set; }

      [DataMember]
      [ApiMember(Name = "Gender", IsRequired = false, Description = "Gender", DataType = "string")]
      public string Gender { get; set; }

      [DataMember]
      [ApiMember(Name = "Title", IsRequired = false, Description = "Title", DataType = "string")]
      public string Title { get; set; }

      [DataMember]
      [ApiMember(Name = "PostalCode", IsRequired = false, Description = "PostalCode", DataType = "string")]
      public string PostalCode { get; set; }

      [DataMember]
      [ApiMember(Name = "City", IsRequired = false, Description = "City", DataType = "string")]
      public string City { get; set; }

      [DataMember]
      [ApiMember(Name = "DateofBirth", IsRequired = false, Description = "DateofBirth", DataType = "DateTime?")]
      public DateTime? DateofBirth { get; set; }
    }

    [DataContract]
    public class SubscribeNewsletterResponse : ResponseBase
    {
    }
    #endregion

    #region UnsubscribeNewsletter
    /// <summary>
    /// Shares Email, PersonId, TopicIds and InverseTopics with SubscribeNewsletter, but has none of
    /// its personal detail fields.
    /// </summary>
    [Api("Unsubscribe from newsletter")]
    [Route("/newsletter/unsubscribe")]
    [DataContract]
    [MqRequest("etc")]
    public class UnsubscribeNewsletter : RequestBase<UnsubscribeNewsletterResponse>
    {
      [DataMember]
      [ApiMember(Name = "Email", IsRequired = true, Description = "Email", DataType = "string")]
      public string Email { get; set; }

      [DataMember]
      [ApiMember(Name = "PersonId", IsRequired = false, Description = "PersonId (optional)", DataType = "GlobalId")]
      public GlobalId PersonId { get; set; }

      [DataMember]
      [ApiMember(Name = "TopicIds", IsRequired = false, Description = "List of topics which are not longer wanted. If empty, person will be unsubscriped completely.", DataType = "List<string>")]
      public List<string> TopicIds { get; set; }

      [DataMember]
      [ApiMember(Name = "InverseTopics", IsRequired = false, Description = "Inverse topic logic: Create (negative) topic instead of deleting it.", DataType = "bool")]
      public bool InverseTopics { get; set; }
    }
    #endregion
}
