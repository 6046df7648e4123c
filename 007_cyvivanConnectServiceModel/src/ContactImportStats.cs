using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Additional information about import of contacts in 
	/// Maileon.
	/// </summary>
    public class ContactImportStats
	{
		/// <summary>
		/// Required duration to Import Contacts in ms
		/// </summary>
		[DataMember, ApiMember(Name = "Duration", IsRequired = false, Description = "Duration of contact import", DataType = "long")]
		public long ContactImportDuration { get; set; }
		/// <summary>
		/// Required duration to get Unsubscriber in ms
		/// </summary>
		[DataMember, ApiMember(Name = "Duration", IsRequired = false, Description = "Duration of getting unsubscriber import", DataType = "long")]
		public long GetUnsubscriberDuration { get; set; }
		/// <summary>
		/// Notification about counts of contacts depending on the status:
		/// new, inserted, deleted,...
		/// </summary>
		[DataMember, ApiMember(Name = "Counts", IsRequired = true, Description = "Beschreibung", DataType = "ContactCounts")]
		public ContactCounts Counts { get; set; }
	}

	/// <summary>
	/// Counts of contact import.
	/// </summary>
    public class ContactCounts
	{
		/// <summary>
		/// Count of all contacts.
		/// </summary>
		[DataMember, ApiMember(Name = "All", IsRequired = false, Description = "All contacts count", DataType = "int")]
		public int All { get; set; }
		/// <summary>
		/// Count of existing contacts.
		/// </summary>
		[DataMember, ApiMember(Name = "Existing", IsRequired = false, Description = "Existing contacts count", DataType = "int")]
		public int Existing { get; set; }
		/// <summary>
		/// Count of new contacts.
		/// </summary>
		[DataMember, ApiMember(Name = "New", IsRequired = false, Description = "New contacts count", DataType = "int")]
		public int New { get; set; }
		/// <summary>
		/// Count of unsubscribed contacts.
		/// </summary>
		[DataMember, ApiMember(Name = "Unsubscribed", IsRequired = false, Description = "Unsubscribed contacts count", DataType = "int")]
		public int Unsubscribed { get; set; }
		/// <summary>
		/// Count of invalid contacts of id and e-mail addresses.
		/// </summary>
		[DataMember, ApiMember(Name = "Invalid", IsRequired = false, Description = "Invalid contacts count", DataType = "int")]
		public int Invalid { get; set; }
	}
}
