/*
 * Records each sent mail or push notification as a row in the DAT_DOC table, linked to a person, a
 * course or both. Each Process method builds a DAT_DOC from the message and its mail context. When
 * mailsArchived is true, it adds the archived mail's file name and folder, then writes the row
 * through the caller's dbContext connection. Billing mails with attachments instead copy each
 * attachment that exists on disk to a path from PathProvider, then log the copy.
 * ConfigurationManager and PathProvider are set from outside and are needed only on that
 * attachment path.
 */
using System;
using System.IO;
using System.Linq;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Text;

namespace cyvivan.Connect.Privoria
{
    public partial class MailPostProcessor : IMailPostProcessor
    {
        /// <summary>
        /// Read only when billing attachments are copied, to get the documents base path.
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Builds the target path for copied billing attachments; no other method here uses it.
        /// </summary>
        public IPathProvider PathProvider { get; set; }

        /// <summary>
        /// Inserts one D_T row for the confirmed person, so each call adds a new row even for the
        /// same person.
        /// </summary>
        public void ProcessDoiConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, NewsletterDOIMailContext dataContext, bool mailsArchived)
        {
            DAT_DOC item = new()
            {
                Knr = null,
                Nr = dataContext.UserAccountPerson.Id.LocalId,                
                Typ = "D_T",
                Beschreibung = "Anmeldung zum Newsletter wurde bestätigt.",
                INFO = "Email wurde versendet an: " + dataContext.MailTo,
            };

            // Without archiving, DatNamDok and PfadDok stay unset and the row points at no file.
            // Example: a Filename of archive\out\m1.eml gives DatNamDok m1.eml and PfadDok
            // archive\out.
            if (mailsArchived)
            {
                var fn = Path.GetFileName(email.Filename);
                var dir = Path.GetDirectoryName(email.Filename);
                item.DatNamDok = fn;
                item.PfadDok = dir;
            }

            item.DokumentTyp = "E-Mail";
            item.TypTxt = "ext. E-Mail";
            // Every row written in this class sets angebotsid and ansprechid to -1.
            item.angebotsid = -1;
            item.ansprechid = -1;

           

            dbContext.Connection.Insert(item);
        }

        /// <summary>
        /// Has the same shape as the confirmation row, but it is typed D_D for the lecturer and
        /// uses the mail subject as the description.
        /// </summary>
        public void ProcessResetLecturerPasswordMail(IOrmLiteDbContext dbContext, EmailMessage email, ResetLecturerPasswordMailContext dataContext, bool mailsArchived)
        {
            DAT_DOC item = new()
            {
                Knr = null,
                Nr = dataContext.LecturerPerson.Id.LocalId,
                Typ = "D_D",
                Beschreibung = email.Subject,
                INFO = "Email wurde versendet an: " + dataContext.MailTo,
            };

            if (mailsArchived)
            {
                var fn = Path.GetFileName(email.Filename);
                var dir = Path.GetDirectoryName(email.Filename);
                item.DatNamDok = fn;
                item.PfadDok = dir;
            }

            item.DokumentTyp = "E-Mail";
            item.TypTxt = "ext. E-Mail";
            item.angebotsid = -1;
            item.ansprechid = -1;

            dbContext.Connection.Insert(item);
        }

        public void ProcessBillingConfirmation(IOrmLiteDbContext dbContext, EmailMessage email, BillingRequestMailContext dataContext, bool mailsArchived)
        {
            // A mail with no attachments is the confirmation itself and gives one row. With
            // attachments, only the attachment files are logged, one row each, and the mail itself
            // gets no row.
            if (email.Attachments.IsNullOrEmpty())
            {
                // Bestätigungsmail. 
                DAT_DOC item = new()
                {
                    Knr = dataContext.CourseId.LocalId,
                    Nr = dataContext.Lecturer.Id.LocalId,
                    Typ = "D_D",
                    INFO = "Email wurde versendet an: " + dataContext.MailTo,
                };

                // Complete billing names only the course; otherwise the billing period is
                // appended. Example: course 123 with BillingFrom X and an empty BillingTo gives
                // "Honorar Teilabrechnung: 123 - X", and a BillingTo of Y appends " bis Y".
                if (dataContext.BillableCourse.CourseBillingMode == CourseBillingMode.Complete)
                {
                    item.Beschreibung = "Honorar Abrechnung: " + dataContext.CourseId.LocalId;
                }
                else
                {
                    item.Beschreibung = "Honorar Teilabrechnung: " + dataContext.CourseId.LocalId + " - " + dataContext.BillingFrom + (string.IsNullOrEmpty(dataContext.BillingTo) ? "" : " bis " + dataContext.BillingTo);
                }
                

                if (mailsArchived)
                {
                    var fn = Path.GetFileName(email.Filename);
                    var dir = Path.GetDirectoryName(email.Filename);
                    item.DatNamDok = fn;
                    item.PfadDok = dir;
                }

                item.DokumentTyp = "E-Mail";
                item.TypTxt = "ext. E-Mail";
                item.angebotsid = -1;
                item.ansprechid = -1;

                // Save is used here rather than Insert, so OrmLite can update an existing row with
                // the same primary key instead of adding one.
                dbContext.Connection.Save(item);
            }
            else
            {
                // The configured documents base path, with "Web-Portal" passed as the default; all
                // copied attachments go under it.
                var path = StringHelper.WithDefault(ConfigurationManager.Settings.LecturerAccountOptions.DocumentsBasePath, "Web-Portal");

                // Rechnung///Honorarbeleg als Attachment.
                foreach (var attachment in email.Attachments)
                {
                    // An attachment whose source file is missing is skipped without a row or an
                    // error.
                    if (File.Exists(attachment.Path))
                    {
                        // A non-blank FileNameTemplate becomes both the copied file's name and
                        // DatNamDok; otherwise the source file's own name is kept.
                        var fn = attachment.FileNameTemplate.IsNullOrEmptyAfterTrim() ? Path.GetFileName(attachment.Path) : attachment.FileNameTemplate;
                        var newPath = PathProvider.GetPath(fn, PathStrategy.None, null, path, "D_D", dataContext.Lecturer.Id.LocalId, "Abrechnung");


                        var dir = Path.GetDirectoryName(newPath);
                        // The copy overwrites any file already at newPath. A failed copy throws
                        // before the row for this attachment is saved, and rows saved for earlier
                        // attachments stay saved.
                        File.Copy(attachment.Path, newPath, true);

                        // Unlike the mail rows, this row carries today's date and is typed as an
                        // external document. It points at the copied file, not at the archived
                        // mail.
                        DAT_DOC item = new()
                        {
                            Nr = dataContext.Lecturer.Id.LocalId,
                            Typ = "D_D",
                            Knr = dataContext.CourseId.LocalId,
                            INFO = "cyvivan.Connect Listendruck",

                            DatNamDok = fn,
                            PfadDok = dir,
                            DokumentTyp = "Sonst",
                            TypTxt = "ext. Dokumente",
                            angebotsid = -1,
                            Datum = DateTime.Today,
                            ansprechid = -1,
                        };



                        if (dataContext.BillableCourse.CourseBillingMode == CourseBillingMode.Complete)
                        {
                            item.Beschreibung = "Honorar Abrechnung: " + dataContext.CourseId.LocalId;
                        }
                        else
                        {
                            item.Beschreibung = "Honorar Teilabrechnung: " + dataContext.CourseId.LocalId + " - " + dataContext.BillingFrom + (string.IsNullOrEmpty(dataContext.BillingTo) ? "" : " bis " + dataContext.BillingTo);
                        }

                        dbContext.Connection.Save(item);
                    }
                }
            }
        }

        /// <summary>
        /// Writes up to two rows, driven by keys in dataContext.Data. A person row is written when
        /// DAT_DOC_TYP and DAT_DOC_NR are both non-empty. A course row is written when DAT_DOC_KNR
        /// is set and DAT_DOC_KNR_SKIP is empty. If neither condition holds, no row is written.
        /// </summary>
        public void ProcessBulkMail(IOrmLiteDbContext dbContext, EmailMessage email, DynamicMailContext dataContext, bool mailsArchived)
        {
            // Header and note are resolved once and shared by both rows.
            var header = StringHelper.WithDefault(dataContext.ArchiveMailCustomHeader, email.Subject);
            var note = StringHelper.WithDefault(dataContext.ArchiveMailCustomNote, "Bulk-Mail-Versand durch cyvivan.Connect an: " + dataContext.MailTo);

            var fn = mailsArchived ? Path.GetFileName(email.Filename) : null;
            var dir = mailsArchived ? Path.GetDirectoryName(email.Filename) : null;
            // Mail whose recipients include the fixed print address marks both rows as "ext.
            // E-Post" instead of "ext. E-Mail".
            var typ = email.To.Contains("printer@postbox.example") ? "ext. E-Post" : "ext. E-Mail";

            if (!string.IsNullOrEmpty(dataContext.Data.GetStringValueOrNull("DAT_DOC_TYP")) && !string.IsNullOrEmpty(dataContext.Data.GetStringValueOrNull("DAT_DOC_NR")))
            {
                // Only Beschreibung is cut to 255 characters; the note goes into INFO uncut.
                DAT_DOC item = new()
                {
                    Knr = dataContext.Data.GetStringValueOrNull("DAT_DOC_KNR"),
                    Nr = dataContext.Data.GetStringValueOrNull("DAT_DOC_NR"),
                    Typ = dataContext.Data.GetStringValueOrNull("DAT_DOC_TYP"),
                    Beschreibung = header.Truncate(255),
                    INFO = note,
                    DatNamDok = fn,
                    PfadDok = dir,
                    DokumentTyp = "E-Mail",
                    TypTxt = typ,
                    angebotsid = -1,
                    ansprechid = -1
                };
                dbContext.Connection.Insert(item);
            }

            // The course row uses Nr "-1" and type D_K. A mail with all the keys set therefore
            // yields two rows with the same header, note and file.
            if (!string.IsNullOrEmpty(dataContext.Data.GetStringValueOrNull("DAT_DOC_KNR")) && string.IsNullOrEmpty(dataContext.Data.GetStringValueOrNull("DAT_DOC_KNR_SKIP")))
            {
                // Zusätzlicher Eintrag für Kurs
                DAT_DOC item = new()
                {
                    Nr = "-1",
                    Knr = dataContext.Data.GetStringValueOrNull("DAT_DOC_KNR"),
                    Typ = "D_K",
                    Beschreibung = header.Truncate(255),
                    INFO = note,
                    DatNamDok = fn,
                    PfadDok = dir,
                    DokumentTyp = "E-Mail",
                    TypTxt = typ,
                    angebotsid = -1,
                    ansprechid = -1
                };
                dbContext.Connection.Insert(item);
            }
        }

        /// <summary>
        /// Logs a push notification much like a bulk mail, with no file attached. It then updates
        /// the app message status when a positive id is given.
        /// </summary>
        public void ProcessPushNotification(IOrmLiteDbContext dbContext, SendPushNotification req, DynamicMailContext dataContext, PushNotificationMessage pushNotificationMessage)
        {
            var header = StringHelper.WithDefault(dataContext.ArchiveMailCustomHeader, pushNotificationMessage.Payload?.Notification?.Title);
            // Only the first 20 characters of the endpoint go into the generated note, and the
            // notification body is appended after a separator. A null payload or body adds nothing
            // after the separator.
            var note = StringHelper.WithDefault(dataContext.ArchiveMailCustomNote, "Push-Notification durch cyvivan.Connect an: " + pushNotificationMessage.Endpoint.Truncate(20)) + @"\r\n\r\n" + pushNotificationMessage.Payload?.Notification?.Body;

            if (!string.IsNullOrEmpty(dataContext.Data.GetStringValueOrNull("DAT_DOC_TYP")) && !string.IsNullOrEmpty(dataContext.Data.GetStringValueOrNull("DAT_DOC_NR")))
            {
                DAT_DOC item = new()
                {
                    Knr = dataContext.Data.GetStringValueOrNull("DAT_DOC_KNR"),
                    Nr = dataContext.Data.GetStringValueOrNull("DAT_DOC_NR"),
                    Typ = dataContext.Data.GetStringValueOrNull("DAT_DOC_TYP"),
                    Beschreibung = header.Truncate(255),
                    INFO = note,
                    DatNamDok = string.Empty,
                    PfadDok = string.Empty,
                    DokumentTyp = "Push",
                    TypTxt = "ext. Push-Nachricht",
                    angebotsid = -1,
                    ansprechid = -1
                };
                // Saved rather than inserted, as the billing rows are.
                dbContext.Connection.Save(item);
            }

            var id = dataContext.GarnezoAppMessageId;

            // Only a positive id triggers the status update; zero or a negative id skips it.
            if(id > 0)
            {
                // The parameter prefix comes from the dialect, so the same SQL text fits each
                // database, with ":" when no dialect provider is set. Example: with "@" the text
                // reads SUCCESS=@success.
                var sp = dbContext.ConnectionFactory.DialectProvider?.ParamString ?? ":";
                dbContext.Connection.ExecuteNonQuery($"update MVHSAPPMESSAGE set SUCCESS={sp}success, VERSANDSTATUS={sp}status where ID = {sp}id", new { success = req.Success, status = req.Status, id = id });
            }
        }
    }
}
