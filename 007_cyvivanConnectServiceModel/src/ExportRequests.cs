/*
 * Describes the contact export contracts: the FullContactExport and DiffContactExport requests,
 * the ContactExportResponse both return, and the ContactExportStats it carries. Both requests
 * inherit ContactExportRequestBase, which binds the response type through ExportRequestBase, so
 * they differ only by type and route. Each request is exposed on an HTTP route and carries the
 * same MqRequest settings for the "etc" queue (not durable, ttl 15000, prefetch 5). The response
 * keeps exported contacts and unsub contacts in separate lists, with DoubleOptIn, LastExportDate
 * and the Stats object describing the run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// statistics of a contact export
    /// </summary>
    public class ContactExportStats
    {
        /// <summary>
        /// when was this exported?
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Date", IsRequired = false, Description = "Beschreibung", DataType = "DateTime")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Timing of the export's main operations, held as one QueryExecutionStats object.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExecutionStats", IsRequired = false, Description = "Duration of main export operations", DataType = "List<QueryExecutionStats>")]
        public QueryExecutionStats ExecutionStats { get; set; }

        /// <summary>
        /// How many contacts were exported?
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ContactCount", IsRequired = false, Description = "number of exported contacts", DataType = "int")]
        public int ContactCount { get; set; }

        /// <summary>
        /// How many unsubs were exported?
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UnsubCount", IsRequired = false, Description = "number of exported Unsub contacts", DataType = "int")]
        public int UnsubCount { get; set; }
    }

    /// <summary>
    /// Declares no members of its own, so everything it sends comes from ContactExportRequestBase;
    /// only its type and the /contacts/export/full route mark it as the full variant.
    /// </summary>
    [Api("Request for full contact export")]
    [Route("/contacts/export/full")]
    [DataContract]
    [MqRequest("etc", durable: false, ttl: 15000, prefetchCount: 5)]
    public class FullContactExport : ContactExportRequestBase
    {
    }

    /// <summary>
    /// Has the same shape as FullContactExport; only the /contacts/export/diff route and the type
    /// set the two apart.
    /// </summary>
    [Api("Request for full contact export")]
    [Route("/contacts/export/diff")]
    [DataContract]
    [MqRequest("etc", durable: false, ttl: 15000, prefetchCount: 5)]
    public class DiffContactExport : ContactExportRequestBase
    {
    }

    /// <summary>
    /// Passing ContactExportResponse as the type argument makes it the reply type of both export
    /// requests.
    /// </summary>
    [DataContract]
    public class ContactExportRequestBase : ExportRequestBase<ContactExportResponse>
    {
    }

    /// <summary>
    /// represents the export of contacts (persons/empfaenger)
    /// </summary>
    [DataContract]
    public class ContactExportResponse : ExportResponseBase
    {
        /// <summary>
        /// Are exported contacts doi verified.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DoubleOptIn", IsRequired = true, Description = "Are exported contacts doi verified.", DataType = "bool")]
        public bool DoubleOptIn { get; set; }

        /// <summary>
        /// Time of last export
        /// </summary>
        [DataMember]
        [ApiMember(Name = "LastExportDate", IsRequired = false, Description = "Last export Date", DataType = "DateTime")]
        public DateTime LastExportDate { get; set; }

        /// <summary>
        /// the exported contacts
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Contacts", IsRequired = true, Description = "contact", DataType = "ContactNL")]
        public List<ContactNL> Contacts { get; set; }

        /// <summary>
        /// the exported unsub-contacts
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UnsubContacts", IsRequired = true, Description = "UnsubContacts", DataType = "ContactNL")]
        public List<ContactNL> UnsubContacts { get; set; }

        /// <summary>
        /// Result object of type ContactImportApiResponse sent with the export; the API metadata
        /// lists it as required.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ApiResponse", IsRequired = true, Description = "Image Stats", DataType = "Imagestats")]
        public ContactImportApiResponse ApiResponse { get; set; }

        ///<summary>
        ///The speed of the export
        ///</summary>
        [ApiMember(Name = "Stats", DataType = "ContactExportStats", IsRequired = true, Description = "List of import stats. Required by API.")]
        [DataMember]
        public ContactExportStats Stats { get; set; }
    }
}
