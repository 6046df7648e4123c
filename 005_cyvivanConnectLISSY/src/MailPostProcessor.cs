/*
 * Records sent notification mails and push messages as contact entries on the persons they
 * concern. Each Process method derives a person or lecturer id and a short note text from its mail
 * context, then skips the record when the id is not positive. For mails, when the mail was already
 * saved and a LISSY OLE directory is configured, the entry goes through CreateOle into that
 * directory. Otherwise a KONTAKT row is inserted with ART "E". GetOleDir picks the directory, and
 * a tenant's own directory takes precedence. Push notifications are always written as KONTAKT rows
 * with ART "P". All methods read ConfigManager, so it must be set before any call.
 */
using System;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public class MailPostProcessor
        : IMailPostProcessor
    {
        /// <summary>
        /// Supplies the OLE directory setting, the multi-tenancy switch and the LISSY user id
        /// stored as LOG_ID on every record.
        /// </summary>
        public IConfigurationManager ConfigManager { get; set; }

        /// <summary>
        /// Writes one contact entry per booked attendant id across all order details. Nothing is
        /// written when sending failed or there is no order.
        /// </summary>
        public void ProcessConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, BookingConfirmationMailContext dataContext, bool success, bool mailsAlreadySaved, string templateName)
        {
            string contactMessage;
            // Maps the template to a label for the note. Both reservation templates share one
            // label, as do both payment reminders. Any unlisted template, such as "unknown.tmpl",
            // gets the same plain label as booking_confirmation.tmpl.
            switch (templateName)
            {
                case "booking_upgrade_wl_confirmation.tmpl":
                    contactMessage = "Anmeldebestätigung (Wartelistenupgrade)";
                    break;

                case "reservation_request.tmpl":
                case "reservation_confirmation.tmpl":
                    contactMessage = "Anmeldebestätigung (Reservierungsbestätigung)";
                    break;

                case "epayment_last_reminder.tmpl":
                case "epayment_reminder.tmpl":
                    contactMessage = "Anmeldebestätigung (Zahlungserinnerung)";
                    break;

                case "epayment_confirmation.tmpl":
                    contactMessage = "Anmeldebestätigung (Zahlungsbestätigung)";
                    break;

                case "booking_confirmation.tmpl":
                default:
                    contactMessage = "Anmeldebestätigung";
                    break;
            }

            // Order details without attendants are filtered out below, so an order with no
            // attendants writes nothing.
            if (success && dataContext != null && dataContext.Order != null && dataContext.Order != null)
            {
                // Decided once for the whole order. An empty LissyOleDirUnc forces KONTAKT rows
                // even when the mail files were saved.
                var useLissyArchive = mailsAlreadySaved && !ConfigManager.Settings.NotificationOptions.LissyOleDirUnc.IsNullOrEmpty();
                foreach (var od in dataContext.Order.OrderDetails.Where(x => x.Attendants.NotNullOrEmpty()))
                {                    
                    // Attendants without an InternalId are skipped. One attendant can contribute
                    // several ids through GetBelegIds, and each positive id gets its own entry
                    // with the same note.
                    foreach (var pId in od.Attendants.Where(x => !x.InternalId.IsNullOrEmpty()).SelectMany(x => x.GetBelegIds()))
                    {
                        var personId = pId.ToInt();
                        if (personId > 0)
                        {
                            // For the plain template and course "X", the note reads
                            // "Anmeldebestätigung für Kurs [X] durch CYVIVAN Connect versandt."
                            var msg = $"{contactMessage} für Kurs [{od.Course}] durch CYVIVAN Connect versandt.";
                            if (useLissyArchive)
                            {
                                var oleDir = GetOleDir(dataContext);                                
                                dbContext.CreateOle(personId, msg, email.Filename, oleDir, ConfigManager.GetLissyUserId());
                            }
                            else
                            {
                                // GetNextId(1) supplies the row id. ADRESSE holds the recipient
                                // address, and ART "E" marks an email contact.
                                dbContext.Connection.Insert(new KONTAKT()
                                {
                                    Id = dbContext.GetNextId(1),
                                    SID = personId,
                                    ADRESSE = email.To,
                                    ART = "E",
                                    DATUM = DateTime.Now,
                                    NOTIZ = msg,
                                    LOG_ID = ConfigManager.GetLissyUserId()
                                });
                            }
                        }
                    }                    
                }
            }
        }        

        /// <summary>
        /// Starts from the global UNC directory. The tenant's OleDir replaces it only when
        /// multi-tenancy is enabled, a tenant is present and that directory exists on disk.
        /// Otherwise it falls back to the global one.
        /// </summary>
        string GetOleDir(IMailContext dataContext)
        {
            var oleDir = ConfigManager.Settings.NotificationOptions.LissyOleDirUnc;
            if (ConfigManager.Settings.GlobalOptions.EnableMultiTenancy  && dataContext.Tenant != null && System.IO.Directory.Exists(dataContext.Tenant.OleDir))
            {
                oleDir = dataContext.Tenant.OleDir;
            }
            return oleDir;
        }

        public void ProcessDoiConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, NewsletterDOIMailContext dataContext, bool mailsSaved)
        {
            var useLissyArchive = mailsSaved && !ConfigManager.Settings.NotificationOptions.LissyOleDirUnc.IsNullOrEmpty();

            // Uses the local part of the subscriber's GlobalId, so a non-positive id writes no
            // entry.
            var personId = dataContext.UserAccountPerson.Id.LocalId.ToInt();
            if (personId > 0)
            {
                var msg = "Anmeldung zum Newsletter wurde bestätigt.";
                if (useLissyArchive)
                {
                    var oleDir = GetOleDir(dataContext);
                    dbContext.CreateOle(personId, msg, email.Filename, oleDir, ConfigManager.GetLissyUserId());
                }
                else
                {
                    dbContext.Connection.Insert(new KONTAKT()
                    {
                        Id = dbContext.GetNextId(1),
                        SID = personId,
                        ADRESSE = email.To,
                        ART = "E",
                        DATUM = DateTime.Now,
                        NOTIZ = msg,
                        LOG_ID = ConfigManager.GetLissyUserId()
                    });
                }
            }
        }

        public void ProcessResetLecturerPasswordMail(IOrmLiteDbContext dbContext, EmailMessage email, ResetLecturerPasswordMailContext dataContext, bool mailsSaved)
        {
            var useLissyArchive = mailsSaved && !ConfigManager.Settings.NotificationOptions.LissyOleDirUnc.IsNullOrEmpty();

            var lecturerId = dataContext.LecturerPerson.Id.LocalId.ToInt();
            if (lecturerId > 0)
            {
                // The note is the mail subject as sent.
                var msg = email.Subject;
                if (useLissyArchive)
                {
                    var oleDir = GetOleDir(dataContext);                    
                    dbContext.CreateOle(lecturerId, msg, email.Filename, oleDir, ConfigManager.GetLissyUserId());
                }
                else
                {
                    dbContext.Connection.Insert(new KONTAKT()
                    {
                        Id = dbContext.GetNextId(1),
                        SID = lecturerId,
                        ADRESSE = email.To,
                        ART = "E",
                        DATUM = DateTime.Now,
                        NOTIZ = msg,
                        LOG_ID = ConfigManager.GetLissyUserId()
                    });
                }
            }
        }

        public void ProcessBillingConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, BillingRequestMailContext dataContext, bool mailsArchived)
        {
            var useLissyArchive = mailsArchived && !ConfigManager.Settings.NotificationOptions.LissyOleDirUnc.IsNullOrEmpty();

            // Unlike the other methods, the id here is taken from Lecturer.Id directly, not from a
            // GlobalId's local part.
            var lecturerId = dataContext.Lecturer.Id.ToInt();
            if (lecturerId > 0)
            {
                var msg = "";

                // With course local id 42, a complete billing gives "Honorar Abrechnung: 42". A
                // partial one from "X" to "Y" gives "Honorar Teilabrechnung: 42 - X bis Y". An
                // empty BillingTo drops the " bis Y" part.
                if (dataContext.BillableCourse.CourseBillingMode == CourseBillingMode.Complete)
                    msg = "Honorar Abrechnung: " + dataContext.CourseId.LocalId; 
                else
                    msg = "Honorar Teilabrechnung: " + dataContext.CourseId.LocalId + " - " + dataContext.BillingFrom + (string.IsNullOrEmpty(dataContext.BillingTo) ? "" : " bis " + dataContext.BillingTo);

                if (useLissyArchive)
                {
                    var oleDir = GetOleDir(dataContext);
                    dbContext.CreateOle(lecturerId, msg, email.Filename, oleDir, ConfigManager.GetLissyUserId());
                }
                else
                {
                    dbContext.Connection.Save(new KONTAKT()
                    {
                        Id = dbContext.GetNextId(1),
                        SID = lecturerId,
                        ADRESSE = email.To,
                        ART = "E",
                        DATUM = DateTime.Now,
                        NOTIZ = msg,
                        LOG_ID = ConfigManager.GetLissyUserId()
                    });
                }
            }
        }

        public void ProcessBulkMail(IOrmLiteDbContext dbContext, EmailMessage email, DynamicMailContext dataContext, bool mailsAlreadySaved)
        {
            var useLissyArchive = mailsAlreadySaved && !ConfigManager.Settings.NotificationOptions.LissyOleDirUnc.IsNullOrEmpty();
            // The record is attached to the address id carried by the dynamic context.
            var adrId = dataContext.DataContextId.ToInt();           
            if (adrId > 0)            
            {
                // A custom archive header replaces the default "Bulk-Mail-Versand: " plus subject
                // note.
                var msg = dataContext.ArchiveMailCustomHeader.WithDefault("Bulk-Mail-Versand: " + email.Subject);
                if (useLissyArchive)
                {
                    var oleDir = GetOleDir(dataContext);
                    dbContext.CreateOle(adrId, msg, email.Filename, oleDir, ConfigManager.GetLissyUserId());
                }
                else
                {
                    // Address and note are cut to 248 characters before insert. The second
                    // argument differs between the two columns.
                    dbContext.Connection.Insert(new KONTAKT
                    {
                        Id = dbContext.GetNextId(1),
                        SID = adrId,
                        ADRESSE = email.To.Truncate(248, false),
                        ART = "E",
                        DATUM = DateTime.Now,
                        NOTIZ = msg.Truncate(248, true),
                        LOG_ID = ConfigManager.GetLissyUserId()
                    });
                }
            }
        }

        /// <summary>
        /// No OLE archive is used here: every push with a positive address id becomes a KONTAKT row
        /// with ART "P". The endpoint takes the place of the mail address. A missing payload or
        /// notification yields an empty title after the prefix.
        /// </summary>
        public void ProcessPushNotification(IOrmLiteDbContext dbContext, SendPushNotification req, DynamicMailContext dataContext, PushNotificationMessage pushNotificationMessage)
        {
            var adrId = dataContext.DataContextId.ToInt();
            if (adrId > 0)
            {
                var msg = dataContext.ArchiveMailCustomHeader.WithDefault("Push-Notification: " + (pushNotificationMessage.Payload?.Notification?.Title));
                dbContext.Connection.Insert(new KONTAKT()
                {
                    Id = dbContext.GetNextId(1),
                    SID = adrId,
                    ADRESSE = pushNotificationMessage.Endpoint.Truncate(248, false),
                    ART = "P",
                    DATUM = DateTime.Now,
                    NOTIZ = msg.Truncate(248, true),
                    LOG_ID = ConfigManager.GetLissyUserId()
                });
            }
        }
    }
}
