/*
 * Records a sent booking-related mail in the document list of each attendee it concerns.
 * ProcessConfirmation chooses a description from the mail template, then writes one DAT_DOC row
 * per attendee and order detail. It links the archived mail file only when mails are archived.
 */
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class MailPostProcessor
    {
        /// <summary>
        /// A sent booking mail is noted in the documents of each attendee (DAT_DOC "D_T", per course); the archived mail
        /// file is linked when there is one. Failed mails are not noted.
        /// </summary>
        public void ProcessConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, BookingConfirmationMailContext dataContext, bool success, bool mailsArchived, string templateName)
        {
            // Nothing is recorded without an order, since the attendees come from its order
            // details.
            if (!success || dataContext?.Order == null)
                return;

            string description;
            // Templates not listed get the plain description.
            switch (templateName)
            {
                case "booking_upgrade_wl_confirmation.tmpl":
                    description = "Anmeldebestätigung (Wartelistenupgrade)";
                    break;
                case "reservation_request.tmpl":
                case "reservation_confirmation.tmpl":
                    description = "Anmeldebestätigung (Reservierungsbestätigung)";
                    break;
                case "epayment_last_reminder.tmpl":
                case "epayment_reminder.tmpl":
                    description = "Anmeldebestätigung (Zahlungserinnerung)";
                    break;
                case "epayment_confirmation.tmpl":
                    description = "Anmeldebestätigung (Zahlungsbestätigung)";
                    break;
                default:
                    description = "Anmeldebestätigung";
                    break;
            }

            // Order details without attendants are skipped.
            foreach (var od in dataContext.Order.OrderDetails.Safe().Where(x => x.Attendants.NotNullOrEmpty()))
            {
                // Only positive person numbers are kept and each once, so a person listed twice on
                // one detail gets one entry; the same person on two details gets one per course.
                foreach (var personId in od.Attendants.Select(a => a.PersonId.LocalId).Where(id => id.ToInt() > 0).Distinct())
                {
                    var item = new DAT_DOC
                    {
                        Knr = od.CourseId.LocalId,
                        Nr = personId,
                        Typ = "D_T",
                        Beschreibung = $"{description} für Kurs [{od.Course}]".Truncate(255),
                        INFO = "Email wurde versendet an: " + email.To,
                        DokumentTyp = "E-Mail",
                        TypTxt = "ext. E-Mail",
                        angebotsid = -1,
                        ansprechid = -1,
                    };
                    // The stored path is split into file name and directory from the mail's file
                    // name.
                    if (mailsArchived)
                    {
                        item.DatNamDok = Path.GetFileName(email.Filename);
                        item.PfadDok = Path.GetDirectoryName(email.Filename);
                    }

                    dbContext.Connection.Insert(item);
                }
            }
        }
    }
}
