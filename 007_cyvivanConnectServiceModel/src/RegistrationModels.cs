using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// For person registration in two step process
	/// </summary>
	[DataContract]
	public class RegisterUserAccountResponse : ResponseBase, IHasContextId
	{
		/// <summary>
		/// Id of current session
		/// </summary>
		[DataMember]
		[ApiMember(Name="SessionId", DataType="string",Description="Id of current session", IsRequired=true)]
		public string SessionId {get;set;}

		/// <summary>
		/// Id of UserAccount
		/// </summary>
		[DataMember]
		[ApiMember(Name = "UserAccountId", DataType = "string", Description = "Id of UserAccount", IsRequired = true)]
		public GlobalId UserAccountId { get; set; }

		/// <summary>
		/// Name of UserAccount
		/// </summary>
		[DataMember]
		[ApiMember(Name="UserName", DataType="string",Description="UserName", IsRequired=true)]
		public string UserName {get;set;}

		/// <summary>
		/// Read-only value taken from the LocalId of UserAccountId, so it always mirrors that id
		/// and has no setter. It cannot be set independently of UserAccountId.
		/// </summary>
		[DataMember]
		[IgnoreDataMember]
		public string Sid { get { return this.UserAccountId.LocalId; } }
	}

	/// <summary>
	/// Attendant for batch registration
	/// </summary>
	[ApiAttribute(Description="Registration details per person and course")]
	[DataContract]
	public class Attendant
	{

		/// <summary>
		/// The parameterless constructor leaves PersonId and ExternalId null and Quantity at 0.
		/// Deserializers use this path, so code reading these members must not assume the defaults
		/// of the other constructors.
		/// </summary>
		public Attendant(){}

		/// <summary>
		/// Builds the GlobalId from the vendor id and the local person id, always typed as
		/// GlobalId.PersonType. It then chains to the GlobalId overload, so both overloads share
		/// the same defaults: Normal level and one seat.
		/// </summary>
		public Attendant(string vendorId, string id, RegistrationLevel level = RegistrationLevel.Normal, int qty = 1) : this(new GlobalId(vendorId, GlobalId.PersonType, id), level, qty)
		{
			
		}
		/// <summary>
		/// Quantity defaults to 1 because a named attendant holds one seat. Only an anonymous
		/// multiple registration should pass a larger count.
		/// </summary>
		public Attendant(GlobalId id, RegistrationLevel level=RegistrationLevel.Normal, int qty =1)
		{
			// The id is stored as given, and a null id is not rejected here.
			this.PersonId = id;
			this.RegistrationLevel = level;
			// The quantity is not checked, so zero or negative values pass through unchanged.
			this.Quantity = qty;
		}



		/// <summary>
		/// Person id
		/// </summary>
		[ApiMember(Name="Id", DataType="string", Description="Person id.", IsRequired=true)]
		[DataMember]
		public GlobalId PersonId { get; set; }

		/// <summary>
		/// Id of registration of attendant/participant in external system
		/// </summary>
		[ApiMember(Name = "InternalId", DataType = "string", Description = "Id of registration of attendant/participant in external system", IsRequired = false)]
		[DataMember]
		public virtual string InternalId { get; set; }

		/// <summary>
		/// Id of registration of attendant/participant in external system
		/// </summary>
		[ApiMember(Name="ExternalId",DataType="string",Description="Id of registration of attendant/participant in external system", IsRequired=false)]
		[DataMember]
		public GlobalId ExternalId{get;set;}

		/// <summary>
		/// Level of registration, eg. normale registration, waiting list etc.
		/// </summary>
		[ApiMember(Name="RegistrationLevel",DataType="RegistrationLevel", Description = "Level of registration, eg. normale registration, waiting list etc.", IsRequired = true)]
		[DataMember]
		public RegistrationLevel RegistrationLevel{get;set;}

		/// <summary>
		/// Numbers of seats per attendant. Should be 1, except for anonymous multiplce registration
		/// </summary>
		[ApiMember(Name="Quantity",DataType="int",Description="Numbers of seats per attendant. Should be 1, except for anonymous multiplce registration",IsRequired=true)]
		[DataMember]
		public int Quantity{get;set;}

		/// <summary>
		/// InvoiceNumber
		/// </summary>
		[ApiMember(Name="InvoiceNumber",DataType="int",Description="InvoiceNumber", IsRequired=false)]
		[DataMember]
		public string InvoiceNumber {get;set;}

		/// <summary>
		/// Detailed fee information for each attendant. Returned after validate or booking calls
		/// </summary>
		[ApiMember(Name="Fees", DataType="AggregatedFee", Description="Detailed fee information for each attendant. Returned after validate or booking calls",IsRequired=false)]
		[DataMember]
		[CustomField("VARCHAR(MAX)")]
		public AggregatedFee Fees { get; set; }

		/// <summary>
		/// SEPA-Mandate id
		/// </summary>
		[ApiMember(Name="MandateId", DataType="string", Description="SEPA-Mandate id", IsRequired=true)]
		[DataMember]
		public string MandateId {get;set;}

		/// <summary>
		/// Name of AlternateFeeGroup set (e.g. group for special children's fees)
		/// </summary>
		[ApiMember(Name = "AlternateFeeGroup", DataType = "string", Description = "Name of AlternateFeeGroup set (e.g. group for special children's fees)", IsRequired = false)]
		[DataMember]
		[Alias("PaymentSchedule")]
		public string AlternateFeeGroup { get; set; }


		/// <summary>
		/// Note
		/// </summary>
		[ApiMember(Name = "Note", DataType = "string", Description = "Note", IsRequired = false)]
		[DataMember]
		public string Note { get; set; }


		/// <summary>
		/// OptionalItems
		/// </summary>
		[ApiMember(Name = "OptionalItems", DataType = "List<CourseOptionalItem>", Description = "OptionalItems", IsRequired = false)]
		[DataMember]
		[CustomField("VARCHAR(MAX)")]
		public List<CourseOptionalItem> OptionalItems { get; set; }

		/// <summary>
		/// Dynamic fields for extra content.
		/// </summary>
		[ApiMember(Name="DynamicData", DataType="IDictionary<string, object>", Description="Dynamic fields for extra content.", IsRequired=false)]
		[DataMember]
		[CustomField("VARCHAR(MAX)")]
		[XmlIgnore]
		public IDictionary<string, object> DynamicData { get; set; }


		/// <summary>
		/// Name of discount
		/// </summary>
		[ApiMember(Name="DiscountName", DataType="string", Description="Name of discount", IsRequired=true)]
		[DataMember]
		public string DiscountName { get; set; }

		/// <summary>
		/// Source of discount (course promotion/person)
		/// </summary>
		[ApiMember(Name = "DiscountSource", DataType = "DiscountSource", Description = "Source of discount (course promotion/person)", IsRequired = true)]
		[DataMember]
		public DiscountSource DiscountSource { get; set; }


		/// <summary>
		/// SelectedVariations
		/// </summary>
		[ApiMember(Name="Variations", DataType="IDictionary<string, string[]>", Description="SelectedVariations", IsRequired=false)]
		[DataMember]
		public IDictionary<string, string[]> Variations { get; set; }




		/// <summary>
		/// Lets an Attendant be used wherever its local person id string is expected. A null
		/// attendant throws NullReferenceException on the member access.
		/// </summary>
		public static implicit operator string(Attendant d)
		{
			// Only the LocalId is returned, so the vendor part of PersonId is lost in the
			// conversion. Two attendants from different vendors with the same local id therefore
			// convert to equal strings.
			return d.PersonId.LocalId;
		}
	}

    /// <summary>
    /// Each row is one logged step of an order. Steps are ordered through SortIndex, as the
    /// IHasSortIndex interface implies, rather than through Id or CreatedAt.
    /// </summary>
    [Api(Description = "Protocol for logging single steps during order process. Mainly used for mail generation.")]
	[DataContract]
	[Alias("ITEM_ORDERPROTOCOLS")]
	public class OrderProtocol : IHasSortIndex
	{
		/// <summary>
		/// Primary key in database
		/// </summary>
		[ApiMember(Name = "Id", DataType = "int", Description="Primary key in database", IsRequired=true)]
		[AutoIncrement]
		[IgnoreDataMember]
		public int Id { get; set; }

		/// <summary>
		/// CreatedAt
		/// </summary>
		[ApiMember(Name = "CreatedAt", DataType = "DateTime", Description = "CreatedAt", IsRequired = true)]
		[DataMember]
		public DateTime? CreatedAt { get; set; }

		/// <summary>
		/// Who is protocol message addressed to?
		/// </summary>
		[ApiMember(Name = "Recipient", DataType = "ProtocolRecipient", Description = "Who is protocol message addressed to?", IsRequired = true)]
		[DataMember]
		public ProtocolRecipient Recipient { get; set; }

		/// <summary>
		/// Notification level, e.g. WARN, ERROR, INFO, etc.
		/// </summary>
		[ApiMember(Name = "RoutingKey", DataType = "string", Description = "Notification level, e.g. WARN, ERROR, INFO, etc.", IsRequired = true)]
		[DataMember]
		public string RoutingKey { get; set; }

		/// <summary>
		/// Header for taken step
		/// </summary>
		[ApiMember(Name = "Header", DataType = "string", Description = "Header for taken step", IsRequired = true)]
		[DataMember]
		public string Header { get; set; }

		/// <summary>
		/// Description of taken step
		/// </summary>
		[ApiMember(Name = "Description", DataType = "string", Description = "Description of taken step", IsRequired = true)]
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// SortIndex of message
		/// </summary>
		[ApiMember(Name = "SortIndex", DataType = "int", Description = "SortIndex of message", IsRequired = true)]
		[DataMember]
		public int SortIndex { get; set; }

		/// <summary>
		/// Joins four fields with hyphens. For example, a protocol with Recipient, RoutingKey
		/// "INFO", Header "Booked" and Description "ok" prints the recipient value followed by
		/// "-INFO-Booked-ok". Null fields become empty segments.
		/// </summary>
		public override string ToString()
		{
			return $"{Recipient}-{RoutingKey}-{Header}-{Description}";
		}
	}


	/// <summary>
	/// One aggregated row of order statistics. Count is the number of orders that share the given
	/// combination of Guest, OneWay and BookingStatus.
	/// </summary>
	public class OrderStats
	{
		public bool Guest { get; set; }
		public bool OneWay { get; set; }
		public BookingStatus BookingStatus { get; set; }
		public long Count { get; set; }
	}
}
