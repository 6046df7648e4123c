/*
 * Extends the common import response with three things: the contacts who unsubscribed, contact
 * import statistics and the date of the last unsubscriber import.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class ContactImportApiResponse : ImportApiResponseBase
	{
		[DataMember, ApiMember(Name = "Unsubscriber", DataType = "ArrayList<Unsubscriber>", Description = "List of all unsubscriber", IsRequired = false)]
		public List<Unsubscriber> Unsubscriber { get; set; }
		[DataMember, ApiMember(Name = "ImportStats", DataType = "ContactImportStats", Description = "Import stats", IsRequired = false)]
		public ContactImportStats ImportStats { get; set; }
		/// <summary>
		/// Documented as LastImportDate but serialized under its property name. It is not nullable,
		/// so an unset value is DateTime.MinValue.
		/// </summary>
		[DataMember, ApiMember(Name = "LastImportDate", DataType = "DateTime", Description = "LastImportDate", IsRequired = true)]
		public DateTime LastUnsubscriberImportDate { get; set; }
	}
}
