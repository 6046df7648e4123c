/*
 * Declares handling for six kinds of message: booking confirmations, newsletter double opt-in,
 * bulk mail, push notifications, lecturer password resets and billing confirmations. Every method
 * takes the database context first, then the email or push request, then the typed data context it
 * was built from. Some methods also take flags.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMailPostProcessor
    {
        /// <summary>
        /// Only this member takes a success flag and a template name.
        /// </summary>
        void ProcessConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, BookingConfirmationMailContext dataContext, bool success, bool mailsArchived, string templateName);
        void ProcessDoiConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, NewsletterDOIMailContext dataContext, bool mailsArchived);
        void ProcessBulkMail(IOrmLiteDbContext dbContext, EmailMessage email, DynamicMailContext dataContext, bool mailsArchived);
        /// <summary>
        /// Takes the push request and its built PushNotificationMessage instead of an EmailMessage.
        /// </summary>
        void ProcessPushNotification(IOrmLiteDbContext dbContext, SendPushNotification req, DynamicMailContext dataContext, PushNotificationMessage pushNotificationMessage);
        void ProcessResetLecturerPasswordMail(IOrmLiteDbContext dbContext, EmailMessage email, ResetLecturerPasswordMailContext resetLecturerPasswordMailContext, bool archiveMail);
        void ProcessBillingConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, BillingRequestMailContext resetLecturerPasswordMailContext, bool archiveMail);
    }
}
