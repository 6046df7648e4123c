/*
 * Request for importing located venue details, with an empty response. Its MqRequest attribute
 * carries 60000 where the other requests carry 15000. It bundles several pieces: geo request
 * strings, optional raw MapQuest answers as JSON strings, a list of distinct venue hashes, the
 * venue records, an import API response and import credentials.
 */
using ServiceStack;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[Api("Beschreibung")]
	[MqRequest("course", false, 60000, PriorityClass.MedHigh)]
	[Route("/venuedetails/import")]
	[DataContract]
	public class VenueDetailLocatingImport : RequestBase<VenueDetailLocatingImportResponse>
	{
		/// <summary>
		/// An int count sent alongside GeoRequests. Nothing in this contract ties it to that list's
		/// length.
		/// </summary>
		[DataMember]
		[ApiMember(Name = ("Size"), DataType = "int", Description = "Number of requests", IsRequired = true)]
		public int Size { get; set; }

		[DataMember]
		[ApiMember(Name = ("GeoRequests"), DataType = "List<string>", Description = "Beschreibung", IsRequired = true)]
		public List<string> GeoRequests { get; set; }

		/// <summary>
		/// Unlike the other members it is not required, so it may be null when no answers are
		/// attached.
		/// </summary>
		[DataMember]
		[ApiMember(Name = ("GeoResponseJsons"), DataType = "List<string>", Description = "Answer from mapquest", IsRequired = false)]
		public List<string> GeoResponseJsons { get; set; }

		/// <summary>
		/// Documented as VenueHashes but serialized under the property name VenueHashesSorted. Per
		/// its description the entries are distinct.
		/// </summary>
		[DataMember]
		[ApiMember(Name = ("VenueHashes"), DataType = "List<int>", Description = "List of the venue hashes (distinct)", IsRequired = true)]
		public List<int> VenueHashesSorted { get; set; }

		[DataMember]
		[ApiMember(Name = ("Venues"), DataType = "List<ITEM_VENUEDETAILS>", Description = "List of venues", IsRequired = true)]
		public List<ITEM_VENUEDETAILS> Venues { get; set; }

		[DataMember]
		[ApiMember(Name = ("ApiResponse"), DataType = "ImportApiResponseBase", Description = "Beschreibung", IsRequired = true)]
		public ImportApiResponseBase ApiResponse { get; set; }

		/// <summary>
		/// Import credentials travel as ordinary data members in the message body, as in
		/// ConfigExport.
		/// </summary>
		[ApiMember(Name = "Username", DataType = "string", Description = "Username for import", IsRequired = true)]
		[DataMember]
		public string Username { get; set; }

		[ApiMember(Name = "Password", DataType = "string", Description = "Password for import of data", IsRequired = true)]
		[DataMember]
		public string Password { get; set; }
	}

	[DataContract]
	public class VenueDetailLocatingImportResponse : ResponseBase
	{
	}
}
