/*
 * Declares newsletter contact operations on a database context: exporting contacts for an export
 * context, applying a list of new unsubscribers, and handling single subscribe or unsubscribe
 * requests.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface INewsletterRepository
    {
        IEnumerable<ContactNL> ExportContacts(IOrmLiteDbContext DbContext, ContactExportContext exportContext);

        void UpdateUnsubscriberContacts(IOrmLiteDbContext DbContext, List<Unsubscriber> newUnsubscriber);
        void Unsubscribe(IOrmLiteDbContext DbContext, UnsubscribeNewsletter data);
        void Subscribe(IOrmLiteDbContext DbContext, SubscribeNewsletter data);
    }
}
