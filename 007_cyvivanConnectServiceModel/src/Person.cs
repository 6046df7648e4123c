/*
 * Models a person record with name, address, birth, language, consent, discount and contact data,
 * as exchanged with clients and stored through OrmLite. The record carries its own change marker,
 * DbChangeAction. SetDbChangeAction passes a new marker first to the contact entries and then to
 * the person, and can call RemoveDeletedEntries on the contact list before that. Id is the storage
 * key required by IHasId, while clients see it as PersonId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Implementing ITrackChanges lets this object be handed to the same delegates that
    /// SetDbChangeAction applies to its contact entries.
    /// </summary>
    [DataContract]
    public class Person : IHasId<GlobalId>, ITrackChanges, IHasAdress
    {
        #region -------- Properties --------
        /// <summary>
        /// Key required by IHasId&lt;GlobalId&gt;; IgnoreDataMember hides it from the wire, so it
        /// travels only as PersonId.
        /// </summary>
        [IgnoreDataMember]
        public GlobalId Id { get; set; }

        /// <summary>
        /// Reads and writes Id directly, so both names hold the same value; virtual lets a subclass
        /// change that mapping.
        /// </summary>
        [DataMember]
        public virtual GlobalId PersonId
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
            }
        }

        [DataMember]
        [ApiMember(Name="Number", IsRequired=true, Description="Number", DataType="string")]
        public string Number { get; set; }

        [ApiMember(Name = "ExternalId", DataType = "string", Description = "Helper field for id values of external system (e.g. cyvivan.Connect.API). Can be used to map persons after update.", IsRequired = false)]
        [DataMember]
        public GlobalId ExternalId { get; set; }

        /// <summary>
        /// Written by SetDbChangeAction below.
        /// </summary>
        [ApiMember(Name = "DbChangeAction", DataType = "DbChangeAction", Description = "", IsRequired = false)]
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }

        [ApiMember(Name = "UserName", DataType = "string", Description = "", IsRequired = false)]
        [DataMember]
        [Size(max = 500)]
        public string UserName { get; set; }

        /// <summary>
        /// NotNull makes the column non-nullable, so the database rejects a person saved without a
        /// first name; LastName works the same way.
        /// </summary>
        [ApiMember(Name = "FirstName", DataType = "string", Description = "FirstName", IsRequired = true)]
        [DataMember]
        [NotNull]
        [Size(max = 100)]
        public string FirstName { get; set; }

        [ApiMember(Name = "LastName", DataType = "string", Description = "LastName", IsRequired = true)]
        [DataMember]
        [NotNull]
        [Size(max = 100)]
        public string LastName { get; set; }

        [ApiMember(Name = "CareOf", DataType = "string", Description = "CareOf", IsRequired = true)]
        [DataMember]
        public string CareOf { get; set; }

        [ApiMember(Name = "DisplayName", DataType = "string", Description = "Name as the course database shows it", IsRequired = false)]
        [DataMember]
        public string DisplayName { get; set; }

        [ApiMember(Name = "Street", DataType = "string", Description = "Street", IsRequired = false)]
        [DataMember]
        public string Street { get; set; }

        [ApiMember(Name = "StreetNumber", DataType = "string", Description = "StreetNumber", IsRequired = false)]
        [DataMember]
        public string StreetNumber { get; set; }

        [ApiMember(Name = "PostalCode", DataType = "string", Description = "PostalCode", IsRequired = false)]
        [DataMember]
        [Size(max = 10)]
        public string PostalCode { get; set; }

        [ApiMember(Name = "City", DataType = "string", Description = "City", IsRequired = false)]
        [DataMember]
        public string City { get; set; }

        [ApiMember(Name = "State", DataType = "string", Description = "State, e.g. Niedersachsen", IsRequired = true)]
        [DataMember]
        public string State { get; set; }

        [ApiMember(Name = "Country", DataType = "string", Description = "Country, e.g. Deutschland", IsRequired = true)]
        [DataMember]
        public string Country { get; set; }

        [ApiMember(Name = "Gender", DataType = "string", Description = "Gender: M(=male)/W(=female)/D(=divers)/F(=company)", IsRequired = true)]
        [DataMember]
        public string Gender { get; set; }

        [ApiMember(Name = "Salutation", DataType = "string", Description = "", IsRequired = true)]
        [DataMember]
        public string Salutation { get; set; }

        [ApiMember(Name = "Title", DataType = "string", Description = "Title, e.g. Prof. Dr. rer. nat.", IsRequired = true)]
        [DataMember]
        public string Title { get; set; }

        [ApiMember(Name = "DateOfBirth", DataType = "DateTime", Description = "Date of birth at UTC 0:00", IsRequired = true)]
        [DataMember]
        public DateTime? DateOfBirth { get; set; }

        [DataMember]
        [ApiMember(Name="PlaceOfBirth", IsRequired=false, Description="Place of birth", DataType="string")]
        public string PlaceOfBirth { get; set; }

        [DataMember]
        [ApiMember(Name="CountryOfBirth", IsRequired=false, Description="Country of birth", DataType="string")]
        public string CountryOfBirth { get; set; }

        [DataMember]
        [ApiMember(Name="NativeLanguage", IsRequired=true, Description="Language", DataType="string")]
        public string NativeLanguage { get; set; }

        [ApiMember(Name = "Nationality", DataType = "string", Description = "Nationality", IsRequired = true)]
        [DataMember]
        public string Nationality { get; set; }

        [ApiMember(Name = "Language", DataType = "Language", Description = "Language", IsRequired = true)]
        [DataMember]
        public string Language { get; set; }

        [ApiMember(Name = "Culture", DataType = "Culture", Description = "Culture code, e.g. de-DE", IsRequired = true)]
        [DataMember]
        public string Culture { get; set; }

        [ApiMember(Name = "TimeZone", DataType = "string", Description = "TimeZone", IsRequired = true)]
        [DataMember]
        public string TimeZone { get; set; }

        [ApiMember(Name = "LevelOfEducation", DataType = "int", Description = "LevelOfEducation", IsRequired = true)]
        [DataMember]
        public int? LevelOfEducation { get; set; }

        /// <summary>
        /// Nullable, so an unknown state differs from false.
        /// </summary>
        [ApiMember(Name = "Barred", DataType = "bool", Description = "Is person barred from online registration process?", IsRequired = true)]
        [DataMember]
        public bool? Barred { get; set; }

        [ApiMember(Name = "BarredDueTo", DataType = "string", Description = "", IsRequired = true)]
        [DataMember]
        public string BarredDueTo { get; set; }


        [DataMember]
        [ApiMember(Name="Survey", IsRequired=true, Description="Consent for survey", DataType="SurveyEnum")]
        public SurveyEnum Survey { get; set; }

        [ApiMember(Name = "ContactInformation", DataType = "List<ContactEntry>", Description = "List of contact entries", IsRequired = true)]
        [DataMember]
        public List<ContactEntry> ContactInformation { get; set; }

        [ApiMember(Name = "DebtorNumber", DataType = "string", Description = "", IsRequired = false)]
        [DataMember]
        public string DebtorNumber { get; set; }
        
        [ApiMember(Name = "DefaultDiscountDetail", DataType = "DiscountDetails", Description = "", IsRequired = true)]
        [DataMember]
        public DiscountDetails DefaultDiscountDetail { get; set; }


        [ApiMember(Name = "Discounts", DataType = "List<DiscountDetails>", Description = "List of additional discounts (usually course specific)", IsRequired = true)]
        [DataMember]
        public List<DiscountDetails> Discounts { get; set; }

        /// <summary>
        /// XmlIgnore keeps this dictionary out of XML serialization, which cannot handle
        /// IDictionary members; DataContract serialization still includes it.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [ApiMember(Name="DynamicData", IsRequired=false, Description="Dynamic fields for extra content.", DataType="IDictionary<string, object>")]
        public IDictionary<string, object> DynamicData { get; set; }

        [DataMember]
        [ApiMember(Name="Readonly", IsRequired=true, Description="Is person readonly? Webservice will not save record.", DataType="bool")]
        public bool Readonly { get; set; }

        [DataMember]
        [ApiMember(Name="UsernameDisputed", IsRequired=true, Description="Person's email adress is already used as username by other records.", DataType="bool")]
        public bool? UsernameDisputed { get; set; }

        #endregion

        #region -------- Methods --------

        /// <summary>
        /// Prefers the number when one is set: Number "123" gives "First Last (Nr.:123)". With a
        /// null or empty Number it falls back to Id.LocalId, so a record without a number still
        /// shows an identifier.
        /// </summary>
        public override string ToString()
        {
            if (!Number.IsNullOrEmpty())
                return $"{FirstName} {LastName} (Nr.:{Number})";

            return $"{FirstName} {LastName} (Id:{Id.LocalId})";
        }

        /// <summary>
        /// getNewChangeValue computes the marker for each tracked item and filter picks which items
        /// receive it; with no filter, every item is updated. The same arguments go down to the
        /// contact list, so one call covers the person and all its contact entries.
        /// </summary>
        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            // Deleted contact entries are removed before the list is marked, so the marking pass
            // below works on the list as it stands after removal.
            if (removeDeletedEntries)
            {
                ContactInformation.RemoveDeletedEntries();
            }

            // Contact entries are handled before the person itself, and removeDeletedEntries is
            // passed on to them as well.
            ContactInformation.SetDbChangeAction(removeDeletedEntries, getNewChangeValue, filter);

            // A null filter means the person is always updated; otherwise the filter decides for
            // this record alone, in a separate call from the ones made for the contacts.
            if (filter == null || filter(this))
            {
                DbChangeAction = getNewChangeValue(this);
            }
            
        }

        #endregion
    }
}
