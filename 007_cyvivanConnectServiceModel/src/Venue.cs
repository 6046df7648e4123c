/*
 * Venue record with address, room, accessibility, visibility window, geo location and tenant data.
 * It exchanges a database change action through ITrackChanges. GetHashCode derives a value from
 * the postal address alone. CourseVenue links a venue to a course and adds a second hash built
 * from names plus city and postal code. Both hashes lowercase their inputs and treat null as
 * empty.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class Venue : IHasAdress, ITrackChanges
    {
        public Venue()
        {
        }
        [DataMember] public GlobalId VenueId { get; set; }
        /// <summary>
        /// Alias of VenueId; reading or writing either one affects the same value.
        /// </summary>
        [DataMember]
        public GlobalId GlobalId { get => VenueId; set => VenueId = value; }
        [DataMember, ApiMember(Name = "DisplayName", IsRequired = true, Description = "Venue name including room number", DataType = "string")]
        public string DisplayName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember] public string Name2 { get; set; }
        [DataMember] public string Name3 { get; set; }
        [DataMember] public string Street { get; set; }
        [DataMember] public string StreetNumber { get; set; }
        [DataMember] public string PostalCode { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string State { get; set; }
        [DataMember] public string Country { get; set; }
        [DataMember] public string Building { get; set; }
        [DataMember] public string Floor { get; set; }
        [DataMember] public string RoomNumber { get; set; }
        [DataMember] public string Room { get; set; }
        [DataMember] public bool BarrierFree { get; set; }
        [DataMember] public string BarrierFreeInfo { get; set; }
        [DataMember] public string Note { get; set; }

        [ApiMember(Name = "Visible", DataType = "bool", Description = "", IsRequired = false), DataMember]
        public bool Visible { get; set; }

        [ApiMember(Name = "VisibleFrom", DataType = "DateTime?", Description = "", IsRequired = false), DataMember]
        public DateTime? VisibleFrom { get; set; }

        [ApiMember(Name = "VisibleTo", DataType = "DateTime?", Description = "", IsRequired = false), DataMember]
        public DateTime? VisibleTo { get; set; }
        [DataMember] public GeoPoint GeoLocation { get; set; }
        [DataMember] public string DirectionsUrl { get; set; }

        [ApiMember(Name = "TenantId", Description = "TenantId", DataType = "string", IsRequired = false), DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public int GeoScore { get; set; }

        /// <summary>
        /// Plain latitude/longitude pair stored as floats; the parameterless constructor leaves
        /// both at 0.
        /// </summary>
        public class GeoPoint
        {
            public GeoPoint()
            {
            }
            public GeoPoint(float lat, float lon)
            {
                this.lat = lat;
                this.lon = lon;
            }
            public float lat { get; set; }
            public float lon { get; set; }
        }

        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }

        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            // Same rule as other change-tracked records: a null filter always applies the
            // callback, otherwise only a true filter result does.
            if (filter == null || filter(this))
            {
                DbChangeAction = getNewChangeValue(this);
            }
        }

        /// <summary>
        /// Only City, Street, StreetNumber and PostalCode feed the hash, so venues at one address
        /// differing in name or room hash alike. Case is ignored, so "Berlin" and "BERLIN" match.
        /// Each step multiplies the running value by 23, so field order matters.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            unchecked
            {
                // ToLower follows the current culture, and null becomes empty, so null and "" give
                // the same contribution.
                hash = hash * 23 + (City ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (Street ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (StreetNumber ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (PostalCode ?? string.Empty).ToLower().GetHashCode();
            }
            return hash;
        }
    }

    public class CourseVenue : Venue, ICourseReference
    {
        /// <summary>
        /// Not serialized; the course link exists only in memory.
        /// </summary>
        [IgnoreDataMember]
        public string CourseId { get; set; }

        /// <summary>
        /// Unlike GetHashCode, this one uses the three name lines plus City and PostalCode and
        /// ignores the street. Two rooms with different names at one address therefore differ.
        /// Swapping Name and Name2 changes the result, because each step multiplies by 23.
        /// </summary>
        public int GetCoopHashCode()
        {
            int hash = 17;
            unchecked
            {
                hash = hash * 23 + (Name ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (Name2 ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (Name3 ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (City ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (PostalCode ?? string.Empty).ToLower().GetHashCode();
            }
            return hash;
        }
    }
}
