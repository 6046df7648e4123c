using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Additional information about unsubscribers
	/// </summary>
	public class Unsubscriber
    {
		#region Public Properties

		/// <summary>
		/// Id of the CRM.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "ExternalId", IsRequired = true, Description = "Id des Adress/Kommunikations Datensatzes", DataType = "string")]
        public string ExternalId { get; set; }
        /// <summary>
        /// Internal Maileon Id
        /// </summary>
        [DataMember]
        [ApiMemberAttribute(Name = "MaileonId", IsRequired = true, Description = "Internal Maileon Id", DataType = "long")]
        public long MaileonId { get; set; }
        /// <summary>
        /// E-Mail of the person (case insensitive).
        /// </summary>
        [DataMember]
		[ApiMemberAttribute(Name = "EMail", IsRequired = true, Description = "E-Mail of person", DataType = "string")]
		public string EMail { get; set; }

        /// <summary>
        /// Source of the unsubscription.
        /// </summary>
        [DataMember]
        [ApiMemberAttribute(Name = "Source", IsRequired = false, Description = "Source of Unsubscription", DataType = "string")]
        public string Source { get; set; }

        /// <summary>
        /// Date of the person's unsubscription.
        /// </summary>
        [DataMember]
        [ApiMemberAttribute(Name = "Date", IsRequired = false, Description = "Unsubscription Date", DataType = "DateTime")]
        public DateTime Date { get; set; }
        #endregion Public Properties
    }
}
