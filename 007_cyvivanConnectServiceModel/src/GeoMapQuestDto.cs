/*
 * Request and response shapes for a MapQuest geocoding call. A new request starts with an empty
 * location list and default options. The defaults ask for a single result without thumbnail maps,
 * ignore latitude and longitude input, and limit the search to a fixed bounding box. In the
 * response, each result pairs the provided location with candidate locations, each with a quality
 * code and coordinates of the request's Coords type.
 */
using ServiceStack;
using System;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
	public class GeoMapQuestRequest
	{
		public List<Location> Locations { get; set; }
		public MapQuestOptions Options { get; set; }

		/// <summary>
		/// Both members are created here, so callers can add locations and change options without
		/// null checks.
		/// </summary>
		public GeoMapQuestRequest()
		{
			Options = new MapQuestOptions();
			Locations = new List<Location>();
		}

		public class MapQuestOptions
		{
			public int MaxResults { get; set; }
			public bool ThumbMaps { get; set; }
			public bool IgnoreLatLngInput { get; set; }
			public Boundingbox BoundingBox { get; set; }
			/// <summary>
			/// Defaults: one result, no thumbnail maps, lat/lng input ignored, and a new box built
			/// from the constants below.
			/// </summary>
			public MapQuestOptions()
			{
				MaxResults = 1;
				ThumbMaps = false;
				IgnoreLatLngInput = true;
				BoundingBox = new Boundingbox();
			}
		}

		public class Boundingbox
		{
			/// <summary>
			/// Degree limits of the default search box; the box's two corners are built from these
			/// four values.
			/// </summary>
			public const float GEO_MIN_LONG = 5.8667f;
			public const float GEO_MAX_LONG = 15.0419f;
			public const float GEO_MIN_LAT = 47.2703f;
			public const float GEO_MAX_LAT = 55.0585f;
			public Coords Ul { get; set; }
			public Coords Lr { get; set; }

			public Boundingbox()
			{
				// The first corner takes the largest latitude with the smallest longitude. The
				// second takes the smallest latitude with the largest longitude, so the two
				// together span the whole box.
				Ul = new Coords(GEO_MAX_LAT, GEO_MIN_LONG);
				Lr = new Coords(GEO_MIN_LAT, GEO_MAX_LONG);
			}
		}

		public class Coords
		{
			public Coords(float lat, float lng)
			{
				Lat = lat;
				Lng = lng;
			}

			public float Lat { get; set; }
			public float Lng { get; set; }
		}

		public class Location
		{
			/// <summary>
			/// Folds postal code, city and street into one line stored in Street. Each part is
			/// trimmed first and blank or null parts become empty. Country is stored as passed,
			/// with "DE" as the default.
			/// </summary>
			public Location(string city, string postalCode, string street, string country = "DE")
			{
				var p = string.IsNullOrWhiteSpace(postalCode) ? "" : postalCode.Trim();
				var s = string.IsNullOrWhiteSpace(street) ? "" : ", " + street.Trim();
				var c = string.IsNullOrWhiteSpace(city) ? "" : city.Trim();

				// A space goes between postal code and city unless both are empty, and the street
				// follows after a comma. For example, "12345", " Town " and "Main St" give "12345
				// Town, Main St". A street alone gives ", Main St".
				Street = p + (c.IsNullOrEmpty() && p.IsNullOrEmpty() ? "" : " ") + c + s;

				Country = country;
			}
			public string City { get; set; }
			public string Street { get; set; }
			public string PostalCode { get; set; }
			public string Country { get; set; }
		}
	}

	public class GeoMapQuestResponse
	{
		public List<Result> Results { get; set; }

		public class Result
		{
			/// <summary>
			/// Uses the request's Location type, so each result carries the address it answers.
			/// </summary>
			public GeoMapQuestRequest.Location ProvidedLocation { get; set; }
			public List<ResponseLocation> Locations { get; set; }


			public class ResponseLocation
			{
				public string GeocodeQualityCode { get; set; }
				/// <summary>
				/// Shares Coords with the bounding box, so answers use the same lat/lng shape as
				/// the request.
				/// </summary>
				public GeoMapQuestRequest.Coords LatLng { get; set; }
			}
		}

	}
}
