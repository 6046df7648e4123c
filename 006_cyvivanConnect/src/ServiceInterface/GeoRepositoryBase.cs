using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Geo locations of the venues in ITEM_VENUEDETAILS, keyed by the venue's address hash
	/// (<see cref="Venue.GetHashCode" />): known locations are put on the exported venues, the
	/// others are asked for from the platform's geocoder (MapQuest batch requests), whose answer
	/// comes back as <see cref="VenueDetailLocatingImport" />.
	/// </summary>
	public abstract class GeoRepositoryBase : IGeoRepository
	{
		/// <summary>
		/// Locations per MapQuest batch request.
		/// </summary>
		public const int MAX_LOCATIONS_PER_REQUEST = 100;

		/// <summary>
		/// Sets the stored locations on the venues and returns the geocoding requests for the
		/// addresses without one (null when there are none).
		/// </summary>
		public virtual VenueDetailLocatingImport Locate(IOrmLiteDbContext DbContext, List<Venue> Venues, Institution institution)
		{
			if (Venues.IsNullOrEmpty())
				return null;

			var known = DbContext.Connection.Select<ITEM_VENUEDETAILS>().Where(x => x.Success).ToSafeDictionary(x => x.VenueHash);
			var missing = new List<ITEM_VENUEDETAILS>();
			var locations = new List<GeoMapQuestRequest.Location>();
			var hashes = new List<int>();

			foreach (var venue in Venues.Where(v => !v.VenueId.IsEmpty()))
			{
				var hash = venue.GetHashCode();
				if (known.TryGetValue(hash, out var details))
				{
					if (venue.GeoLocation == null)
						venue.GeoLocation = new Venue.GeoPoint(details.GeoLat, details.GeoLong);
					venue.GeoScore = details.GeoScore;
					continue;
				}

				if (venue.City.IsNullOrEmptyAfterTrim() && venue.PostalCode.IsNullOrEmptyAfterTrim())
					continue;

				missing.Add(new ITEM_VENUEDETAILS
				{
					VenueId = StringHelper.ToInt(venue.VenueId.LocalId),
					VenueHash = hash,
					Street = (venue.Street + " " + venue.StreetNumber).Trim(),
					PostalCode = venue.PostalCode,
					City = venue.City
				});

				if (!hashes.Contains(hash))
				{
					hashes.Add(hash);
					locations.Add(new GeoMapQuestRequest.Location(venue.City ?? string.Empty, venue.PostalCode ?? string.Empty,
						(venue.Street + " " + venue.StreetNumber).Trim(), venue.Country.WithDefault(institution?.Country).WithDefault("DE")));
				}
			}

			if (hashes.Count == 0)
				return null;

			var requests = new List<string>();
			for (var i = 0; i < locations.Count; i += MAX_LOCATIONS_PER_REQUEST)
			{
				var request = new GeoMapQuestRequest();
				request.Locations.AddRange(locations.Skip(i).Take(MAX_LOCATIONS_PER_REQUEST));
				requests.Add(request.ToJson());
			}

			return new VenueDetailLocatingImport
			{
				Size = requests.Count,
				GeoRequests = requests,
				VenueHashesSorted = hashes,
				Venues = missing
			};
		}

		/// <summary>
		/// Stores the geocoder's answer (one result per hash, in the order of the hashes) for the
		/// venues of each hash.
		/// </summary>
		public virtual void ProcessLocatedVenues(IOrmLiteDbContext DbContext, GeoMapQuestResponse GeoResponse, List<int> VenueHashes, List<ITEM_VENUEDETAILS> VenueIds)
		{
			var existing = DbContext.Connection.Select<ITEM_VENUEDETAILS>().ToSafeDictionary(x => x.VenueId);

			for (var i = 0; i < VenueHashes.Count && i < GeoResponse.Results.Count; i++)
			{
				var location = GeoResponse.Results[i]?.Locations?.FirstOrDefault(l => l?.LatLng != null);
				foreach (var venue in VenueIds.Safe().Where(v => v.VenueHash == VenueHashes[i]))
				{
					if (!existing.TryGetValue(venue.VenueId, out var row))
						row = new ITEM_VENUEDETAILS { VenueId = venue.VenueId };

					row.VenueHash = VenueHashes[i];
					row.ModifiedAt = DateTime.Now;
					row.Success = location != null;
					row.GeoLat = location?.LatLng.Lat ?? 0;
					row.GeoLong = location?.LatLng.Lng ?? 0;
					row.GeoScore = GetGeoScore(location?.GeocodeQualityCode);
					DbContext.Connection.Save(row);
					existing[row.VenueId] = row;
				}
			}
		}

		/// <summary>
		/// 0-100 from the granularity of a MapQuest quality code (e.g. P1AAA): point or address
		/// 100, intersection or street 75, postal code 50, administrative area 25.
		/// </summary>
		protected static int GetGeoScore(string geocodeQualityCode)
		{
			switch (geocodeQualityCode.IsNullOrEmpty() ? ' ' : char.ToUpperInvariant(geocodeQualityCode[0]))
			{
				case 'P':
				case 'L':
					return 100;
				case 'I':
				case 'B':
					return 75;
				case 'Z':
					return 50;
				case 'A':
					return 25;
				default:
					return 0;
			}
		}
	}
}
