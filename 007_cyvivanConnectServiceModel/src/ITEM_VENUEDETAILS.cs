namespace cyvivan.Connect.ServiceModel
{
	using System;
	using ServiceStack.DataAnnotations;

	using ServiceStack.Model;

	/// <summary>
	/// Tabelle für alle Adressen der vorkommenden Geoscape Objekte
	/// </summary>
	/// <remarks>
	/// Veränderungsdatum wird bei jeder änderung an diesem Eintrag eingetragen
	/// </remarks>
	public class ITEM_VENUEDETAILS : IHasId<int>
	{
		/// <summary>
		/// The database generates Id on insert, so new rows leave it at zero.
		/// </summary>
		[AutoIncrement]
		public int Id { get; set; }

		[Alias("venue_id")]
		public int VenueId { get; set; }

		/// <summary>
		/// Hilfsfeld um Adresse auf Gleichheit zu vergleichen
		/// </summary>
		[Alias("venue_hash")]
		public int VenueHash { get; set; }

		/// <summary>
		/// ModifiedAt is set on every change to the row, as the class remarks state.
		/// </summary>
		[Alias("modified_at")]
		public DateTime ModifiedAt { get; set; }

		/// <summary>
		/// Latitude and longitude are stored as float, which keeps only about seven significant
		/// digits.
		/// </summary>
		[Alias("geo_lat")]
		public float GeoLat { get; set; }

		[Alias("geo_long")]
		public float GeoLong { get; set; }

		/// <summary>
		/// Bewertung des Geocoding-Results, 0-100, 50 als vertretbarer Wert, 100 Beste
		/// </summary>
		[Alias("geo_score")]
		public int GeoScore { get; set; }

		/// <summary>
		/// Das geo-coding wurde richtig interpretiert
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Straße und Hausnummer
		/// </summary>
		[Ignore]
		public string Street { get; set; }

		/// <summary>
		/// Postleitzahl
		/// </summary>
		[Ignore]
		public string PostalCode { get; set; }

		/// <summary>
		/// Stadt
		/// </summary>
		[Ignore]
		public string City { get; set; }
	}    
}
