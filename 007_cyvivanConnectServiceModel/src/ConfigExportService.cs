/*
 * Defines the message contract for exporting configuration. A ConfigExport request carries
 * credentials, settings, shared configuration and a status summary, and a ConfigExportResponse
 * with a vendor id answers it. The request has an HTTP route and an MqRequest attribute. It
 * implements ICancellableRequest through a token that is kept off the wire.
 */
using ServiceStack;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading;

namespace cyvivan.Connect.ServiceModel
{
	[Api("Export config to global api")]
	[MqRequest("etc", false, 15000, PriorityClass.MedHigh)]
	[DataContract]
	[Route("/export/config")]
	public class ConfigExport : RequestBase<ConfigExportResponse>, ICancellableRequest
	{
		[DataMember, ApiMember(Name = "Username", DataType = "string", Description = "Beschreibung", IsRequired = true)]
		public string Username { get; set; }
		[DataMember, ApiMember(Name = "Password", DataType = "string", Description = "Beschreibung", IsRequired = true)]
		public string Password { get; set; }


		/// <summary>
		/// IgnoreDataMember keeps the token out of the serialized contract, so it exists only in
		/// the process that sets it and is not received from clients.
		/// </summary>
		[IgnoreDataMember]
		public CancellationToken CancellationToken { get; set; }
		[DataMember, ApiMember(Name = "Settings", DataType = "Settings", Description = "Settings", IsRequired = true)]
		public Settings Settings { get; set; }
		[DataMember, ApiMember(Name = "Shared", DataType = "SharedConfiguration", Description = "Shared configuration", IsRequired = true)]
		public SharedConfiguration Shared { get; set; }
		[DataMember, ApiMember(Name = "StatusSummary", DataType = "StatusSummary", Description = "Summary of webservice summary", IsRequired = true)]
		public StatusSummary StatusSummary { get; set; }
	}

	[DataContract]
	public class ConfigExportResponse : ResponseBase
	{
		/// <summary>
		/// Travels as a string on the wire, although the ApiMember metadata documents it as Int64.
		/// </summary>
		[DataMember, ApiMember(Name = "VendorId", DataType = "Int64", Description = "Vendor id in global API", IsRequired = true)]
		public string VendorId { get; set; }
	}
}
