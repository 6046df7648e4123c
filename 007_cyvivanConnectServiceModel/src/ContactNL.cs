using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Contact class used for cyvivan brief.
	/// </summary>
    public class ContactNL
	{
		#region Public Properties
		/// <summary>
		/// Id of the CRM.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "ExternalId", IsRequired = true, Description = "Id des Adress/Kommunikations Datensatzes", DataType = "string")]
		public string ExternalId { get; set; }

		/// <summary>
		/// "Dozent" or "Teilnehmer" depending what was once the mapping dataset in maileon
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "Role", IsRequired = false, Description = "Dozent oder Teilnehmer", DataType = "string")]
		public string Role { get; set; }

		/// <summary>
		/// Optional academic or other title, sent as its own field and not merged into Address or
		/// Salutation.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "Title", IsRequired = false, Description = "Titel des Teilnehmer oder Dozenten", DataType = "string")]
		public string Title { get; set; }

		/// <summary>
		/// Anrede, which can be used for composing e-mails.
		/// Vorgesehenes Merkmal enthält eigentlich Textbausteine,
		/// die zur Adressierung in der E-Mail benötigt werden wie
		/// "Frau Vorname Nachname" oder "Sehr geehrte Frau Vorname Nachname"
		/// oder ähnliches.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "Address", IsRequired = false, Description = "How to address someone", DataType = "string")]
		public string Address { get; set; }

		/// <summary>
		/// Basic Salutation which should be a field with the label "Anrede"
		/// which contains only "Herr" or "Frau" if given.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "Salutation", IsRequired = false, Description = "Given basic salutation", DataType = "string")]
		public string Salutation { get; set; }

		/// <summary>
		/// Vorname.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "FirstName", IsRequired = false, Description = "Vorname", DataType = "string")]
		public string FirstName { get; set; }

		/// <summary>
		/// Nachname.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "LastName", IsRequired = false, Description = "Name", DataType = "string")]
		public string LastName { get; set; }

		/// <summary>
		/// Gender of the contact. No gender specific salutation!
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "Gender", IsRequired = false, Description = "Geschlecht", DataType = "string")]
		public string Gender { get; set; }

		/// <summary>
		/// Date of Birth
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "DateOfBirth", IsRequired = false, Description = "Date of Birth", DataType = "DateTime?")]
		public DateTime? DateOfBirth { get; set; }

		/// <summary>
		/// Zip code of contact (residency)
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "ZipCode", IsRequired = false, Description = "Zip code", DataType = "string")]
		public string ZipCode { get; set; }

		/// <summary>
		/// City of contact (residency)
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "City", IsRequired = false, Description = "City", DataType = "string")]
		public string City { get; set; }

		/// <summary>
		/// Primary E-Mail of the person (case insensitive).
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "EMail", IsRequired = true, Description = "E-Mail of person", DataType = "string")]
		public string EMail { get; set; }

		/// <summary>
		/// Nullable, so a contact who never visited or gave a course carries no date at all instead
		/// of a placeholder value.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "LastCourse", IsRequired = false, Description = "Last visited or given course", DataType = "DateTime")]
		public DateTime? LastCourse { get; set; }

		/// <summary>
		/// Not nullable: a value that is never set stays DateTime.MinValue, which any comparison
		/// against a last-sync time must take into account.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "LastModifiedAt", IsRequired = false, Description = "Last time user or lecturer was modified", DataType = "DateTime")]
		public DateTime LastModifiedAt { get; set; }

		/// <summary>
		/// Marks whether this contact is to be inserted or deleted on the receiving side; an unset
		/// value stays at the enum default.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "DbChangeAction", IsRequired = false, Description = "insert or delete", DataType = "DbChangeAction")]
		public DbChangeAction DbChangeAction { get; set; }
		#endregion Public Properties
	}
}
