using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using cyvivan.Connect.ServiceModel;
using static cyvivan.Connect.ServiceModel.GlobalIdExtensions;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// custom type for portal internal order
	/// </summary>
	[Alias(TABLE_NAME)]
	public class InternalPortalOrder
	{
		/// <summary>
		/// Table name the ORM maps this type to through the Alias attribute; renaming it points
		/// reads and writes at a different table.
		/// </summary>
		public const string TABLE_NAME = "ITEM_PORTAL_ORDERS";

		/// <summary>
		///  Idendity key
		/// </summary>
		[DataMember]
		[AutoIncrement]
		public long Id { get; set; }

		/// <summary>
		///   Order id
		/// </summary>
		[ApiMember(Name = nameof(OrderId), DataType = "string", Description = "Unique id for order", IsRequired = true)]
		[DataMember]
		public string OrderId { get; set; }

		/// <summary>
		///   Vendor id
		/// </summary>
		[ApiMember(Name = "Note", DataType = "string", Description = "Additional note", IsRequired = true)]
		[DataMember]
		public string VendorId { get; set; }

		/// <summary>
		///   account id
		/// </summary>
		[ApiMember(Name = nameof(UserAccountId), DataType = nameof(GlobalId), Description = "Portal UserAccountId", IsRequired = true)]
		[DataMember]
		public string UserAccountId { get; set; }

		/// <summary>
		/// Is order from Gastkonto
		/// </summary>
		[ApiMember(Name = nameof(Guest), DataType = "bool", Description = "Flag if it's a guest order")]
		[DataMember]
		public bool Guest { get; set; }

		/// <summary>
		/// Parent Order Id
		/// </summary>
		public string ParentOrderId { get; set; }

        /// <summary>
        /// Like ParentOrderId, carries no DataMember attribute.
        /// </summary>
        public string DataContext { get; set; }
  
	}
}
