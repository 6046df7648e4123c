using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Newsletter contacts: the export reads them through the SQL templates of the folder
	/// Contacts; sign-ups, unsubscriptions and topics are the course database's.
	/// </summary>
	public abstract class NewsletterRepositoryBase : INewsletterRepository
	{
		public IConfigurationManager ConfigurationManager { get; set; }
		public cyvivanConnectState State { get; set; }

		public virtual IEnumerable<ContactNL> ExportContacts(IOrmLiteDbContext DbContext, ContactExportContext exportContext)
		{
			return exportContext.SelectContacts();
		}

		public abstract void UpdateUnsubscriberContacts(IOrmLiteDbContext DbContext, List<Unsubscriber> newUnsubscriber);

		public abstract void Unsubscribe(IOrmLiteDbContext DbContext, UnsubscribeNewsletter data);

		public abstract void Subscribe(IOrmLiteDbContext DbContext, SubscribeNewsletter data);

		/// <summary>
		/// Sets the newsletter topics of the records of one kind (T participant, D lecturer, P
		/// contact person).
		/// </summary>
		protected abstract void UpdateTopics(IOrmLiteDbContext DbContext, string recordType, List<int> recordIds, List<string> topicIds);
	}
}
