/*
 * Subclasses three option types (notifications, booking, legacy POP3 order import) and overrides
 * their settings so each carries System.ComponentModel metadata: a German DescriptionAttribute
 * and, on some members, an Editor, TypeConverter or PasswordPropertyText attribute that a
 * component-model designer such as a property grid reads when it shows and edits the value. The
 * overrides add no checks or conversions of their own. Except for one member that forwards to the
 * base property, each is an auto-property that keeps its value in the subclass's own backing
 * field, and every virtual read through a base-typed reference reaches that field. Each class also
 * overrides ToString to return a label from the HL alias.
 */
using System.Collections.Generic;
using System.ComponentModel;
using cyvivan.Connect.ServiceModel;
using HL = cyvivan.Connect.Configuration.Localization.Localization_Settings;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    /// <summary>
    /// The class-level description gives the whole section a caption. The member overrides below
    /// only add attributes, so code that works with a NotificationOptions reference can be handed
    /// this subclass unchanged.
    /// </summary>
    [Description("Einstellung zu Benachrichtigungen")]
    public class AnnotatedNotificationOptions : NotificationOptions
    {
        /// <summary>
        /// As an auto-property override, this replaces the base accessors entirely, so any
        /// base-class code reading the property virtually sees the value stored here.
        /// </summary>
        [Description("Soll bei erfolgreicher Anmeldung Bestätigungsmail an Teilnehmer verschickt werden?")]
        public override bool ShouldSendConfirmationMail { get; set; }

        /// <summary>
        /// An independent flag from ShouldSendConfirmationMail. Nothing in this class links the
        /// two, so either, both or neither may be set.
        /// </summary>
        [Description("Soll bei erfolgreichem Epayment eine Zahlungsbestätigung per Email an den Teilnehmer geschickt werden?")]
        public override bool ShouldSendEpaymentConfirmationMail { get; set; }

        /// <summary>
        /// Worded as a suppression, so true means no mail. That is the reverse of the Should...
        /// flags above. A bool auto-property reads false until assigned, so the mail is not
        /// suppressed by default.
        /// </summary>
        [Description("Soll die Bestätigungs-Email nach einer Reservierungsanfrage unterdrückt werden?")]
        public override bool SuppressReservationRequestMail { get; set; }

        [Description("Soll die Bestätigungs-Email nach einer Reservierungsbestätigung unterdrückt werden?")]
        public override bool SuppressReservationConfirmationMail { get; set; }

        /// <summary>
        /// Stored as entered. Whether it interacts with ShouldSendConfirmationMail is not decided
        /// here.
        /// </summary>
        [Description("Soll die Bestätigungs-Email bei Epayment nach dem Zahlungsprozess geschickt werden?")]
        public override bool SendBookingConfirmationAtPayment { get; set; }

        /// <summary>
        /// Goes with SendPaymentReminderDelayMin below, but the class does not enforce that
        /// pairing.
        /// </summary>
        [Description("Soll bei Epayment eine Zahlungserinnerung verschickt werden?")]
        public override bool SendPaymentReminder { get; set; }

        /// <summary>
        /// A plain int with no range check, so zero or negative values are accepted as typed. The
        /// unit is minutes, as the description states.
        /// </summary>
        [Description("Nach wie vielen Minuten soll bei Epayment eine Zahlungserinnerung geschickt werden?")]
        public override int SendPaymentReminderDelayMin { get; set; }

        /// <summary>
        /// This flag and the weekly and monthly flags below are separate booleans, so any
        /// combination of the three can be enabled.
        /// </summary>
        [Description("Soll täglich eine Mail mit Buchungsstatistiken verschickt werden?")]
        public override bool SendDailyOrderStatistics { get; set; }
        
        [Description("Soll wöchentlich eine tägliche Mail mit Buchungsstatistiken für die Woche verschickt werden?")]
        public override bool SendWeeklyOrderStatistics { get; set; }
        
        [Description("Soll eine montatliche Mail mit Buchungsstatistiken für den Monat verschickt werden?")]
        public override bool SendMonthlyOrderStatistics { get; set; }
        
        /// <summary>
        /// Pairs with MailArchiveDirectory. Setting this flag does not require the directory to be
        /// filled in at this level.
        /// </summary>
        [Description("Sollen alle Email im Verzeichnis MailsArchive archiviert werden")]
        public override bool ShouldArchiveMails { get; set; }

        /// <summary>
        /// The Editor attribute names FolderNameEditor with UITypeEditor as its base type, so a
        /// designer offers a folder-browse dialog. The value stays an ordinary string, and its
        /// existence is not checked here.
        /// </summary>
        [Description("Pfad zum Mail-Archiv")]
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public override string MailArchiveDirectory { get; set; }
        
        /// <summary>
        /// Same folder-picker editor as the archive path. The description asks for a network share,
        /// but the text is not validated as a UNC path.
        /// </summary>
        [Description("Pfad zu Dateifreigabe für LISSY-OLEDIR")]
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public override string LissyOleDirUnc { get; set; }
        
        /// <summary>
        /// Written with the ServiceModel namespace qualifier. The booking class below refers to
        /// PathStrategy without one.
        /// </summary>
        [Description("Strategie zur Generierung von Unterordner")]
        public override ServiceModel.PathStrategy ArchivePathStrategy { get; set; }

        /// <summary>
        /// No initializer, so the list is null until something assigns it. Readers should handle
        /// null as well as an empty list.
        /// </summary>
        [Description("Empfänger von Benachrichtigungen")]
        public override List<MailNotificationRecipient> MailNotificationRecipients { get; set; }

        /// <summary>
        /// The property has the same name as its type. C# allows this, and inside the class the
        /// name resolves to whichever one fits the context.
        /// </summary>
        [Description("An wen soll Bestätigungsemail verschickt werden: Teilnehmer oder Debitor (Kontoinhaber bei Abbuchung, Rechnungsempfänger bei Überweisung)")]
        public override ConfirmationMailRecipient ConfirmationMailRecipient { get; set; }

        /// <summary>
        /// The description depends on a Staffer field in a CourseDetails statement. This class does
        /// not check that the field exists.
        /// </summary>
        [Description("Sollen die Anmelde-Protokolle auch an die Fachbereichsleiter/HPMs gesendet werden? (Achtung: Erfordert Feld Staffer in CourseDetails-Statement))")]
        public override bool NotifyDepartment { get; set; }


        /// <summary>
        /// Although the description is phrased as a yes/no question, the value is a
        /// CouponDeliveryMode, not a bool.
        /// </summary>
        [Description("Sollen die Gutscheine in einer einzelnen Mail ausgeliefert werden?")]
        public override CouponDeliveryMode CouponDeliveryMode { get; set; }

        /// <summary>
        /// Switches forwarding on. The companion pattern below chooses which messages are sent.
        /// </summary>
        [Description("Sollen den Benachrichtigungen an ein lokales datenbankbasiertes Nachrichtensystem geschickt werden, z.B. LISSY-Wiedervorlage?")]
        public override bool SendNotificationsToLocalMessageSystem { get; set; }
        
        /// <summary>
        /// The examples use regular-expression syntax: '.*' matches any text, and 'error.*' matches
        /// text that begins with error. The string is stored unparsed, so an invalid pattern is not
        /// caught here.
        /// </summary>
        [Description(
            "Welche Nachrichten sollen an das lokale Nachrichtensystem verschickt werden? Bsp: '.*' => alle, 'error.*' => nur Fehler")]
        public override string SendNotificationsToLocalMessageSystemMatchPattern { get; set; }

        /// <summary>
        /// Another folder-picker string. As with the other directory settings, nothing here checks
        /// that the path exists.
        /// </summary>
        [Description("Pfad zu Dateifreigabe für Listenverzeichnis. Bei Einsatz von LISSY kann das Standard-Listenverzeichnis verwendet werden.")]
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public override string LLDir { get; set; }

        /// <summary>
        /// The description names a standard version, but this override assigns no initial value. An
        /// unset property therefore holds the enum's zero value.
        /// </summary>
        [Description("Welche QuickPDF-Version soll eingesetzt werden? (Standard: V13)")]
        public override QuickPdfVersion QuickPdfVersion { get; set; }

        /// <summary>
        /// The flag, base URL and schedule below form one group. Each is stored independently, and
        /// none is required when the flag is true.
        /// </summary>
        [Description("Wartelisten-Benachrichtigungen")]
        public override bool EnableWaitingListNotifications { get; set; }

        [Description("Basis-URL für Wartelisten-Benachrichtigungen")]
        public override string WaitingListNotificationUrl { get; set; }
        
        /// <summary>
        /// The cron expression is kept as raw text and is not parsed or validated in this class.
        /// </summary>
        [Description("Zeitplan (=Cron-Expression) für Wartelisten-Benachrichtigungen")]
        public override string WaitingListNotificationSchedule { get; set; }
        
        /// <summary>
        /// Each element is a SendBulkMails job. Like the recipients list, this is null until
        /// assigned.
        /// </summary>
        [Description("Liste mit Jobs für automatische E-Mail-Benachrichtigungen")]
        public override List<SendBulkMails> BulkNotifications { get; set; }
        
        /// <summary>
        /// Nullable, so null (not configured) is distinct from 0. Read with BulkPauseMin, a size of
        /// 100 and a pause of 5 mean batches of 100 mails with five minutes between batches.
        /// </summary>
        [Description("Paketgröße beim Massen-Mailversand (n Mails pro Zeitraum)")]
        public override int? BulkBatchSize { get; set; }
        
        /// <summary>
        /// Also nullable, with the same distinction between unset and zero.
        /// </summary>
        [Description("Pause in Minuten zwischen zwei Paketem beim Massenmailversand.")]
        public override int? BulkPauseMin { get; set; }
        
        /// <summary>
        /// Narrower than DisableAllBulkLogs below, which per its description turns off bulk logs
        /// entirely. The class does not resolve the overlap.
        /// </summary>
        [Description("Verschicke kein Bulk Log wenn keine Mails verschickt worden sind.")]
        public override bool NoBulkLogOnEmptyJob { get; set; }
        
        [Description("Verschicke keine Bulk Logs.")]
        public override bool DisableAllBulkLogs { get; set; }
        
        /// <summary>
        /// Pairs with SendNewsletterDOIConfirmation. Both are plain flags with no dependency
        /// enforced here.
        /// </summary>
        [Description("Verifizierung durch DOI bei Anmeldung zum Newsletter (via Buchung) aktivieren, wenn DOI nicht vom Newsletter-Anbieter durchgeführt wird.")]
        public override bool EnableNewsletterDOI { get; set; }
        
        [Description("Wenn DOI bestätigt worden ist, eine Email an die CYVIVAN verschicken und unter Kontakte (Privoria) eintragen.")]
        public override bool SendNewsletterDOIConfirmation { get; set; }

        [Description("Wenn aktiv, dann wird via Notificationmanager an alle Listener mit entsprechenden matchPattern eine Email über die Änderung der Nutzerdaten verschickt.")]
        public override bool EnableUserAccountChangedNotification { get; set; }

        /// <summary>
        /// A single string. How an empty or null value is treated is not defined in this class.
        /// </summary>
        [Description("Wenn die Buchungen als XML Datei gespeichert werden, wird zusätzlich an diesen Empfänger die XML Datei als Email geschickt.")]
        public override string PrivoriaXmlMailRecipient { get; set; }

        /// <summary>
        /// Stored as entered. The exception it describes is not raised by this class.
        /// </summary>
        [Description("Wenn aktiv, dann wird bei unbestätigten Firmenkonten ein Fehler geworfen wenn versucht wird das Passwort zurückzusetzen.")]
        public override bool DisableCompanyPasswortResetWhenNotVerified { get; set; }

        [Description("Wenn aktiv, dann wird beim erfolgreichen Aufruf von VerifyMail eine Bestätigungs Email verschickt.")]
        public override bool ShouldSendVerificationConfirmationMail { get; set; }


        /// <summary>
        /// A boolean trigger. The bulk job it refers to is configured through BulkNotifications.
        /// </summary>
        [Description("Soll bei späten Anmeldungen zu Online-Kursen automatisch der Versand der Zugangsdaten (per Bulk-Mail-Job) ausgelöst werden, wenn das Versand-Datum für den normalen Bulk-Job überschritten wurde?")]
        public override bool SendOnlineAccessDataLastMinute { get; set; }
        
        /// <summary>
        /// The routing key is named only in the description text, not in code here.
        /// </summary>
        [Description("An wen soll beim Updates eines Kursangebots die Mail verschickt werden? Es wird der routingkey 'lecturer.contract.update' genutzt ")]
        public override PlanningUpdateRecipients CoursePlanningUpdateMailRecipients { get; set; }
        
        /// <summary>
        /// The description names the two modes, Info and Attach, that the enum is expected to
        /// distinguish.
        /// </summary>
        [Description("Info: attachment_info_log wird verschickt (Infos zu den gespeicherten Attachments im Verwaltungsprogramm). Attach: attachment_log wird verschickt (Dateien werden angehängt).")]
        public override OrderAttachmentLogMode OrderAttachmentLogMode { get; set; }
        
        /// <summary>
        /// Null until assigned, like the other list-valued settings.
        /// </summary>
        [Description("Hints für Mail-Templates: Können für globale Einstellungen genutzt werden.")]        
        public override List<MailTemplateHintContainer> MailTemplateHints { get; set; }
        
        /// <summary>
        /// The name SmtpClient does not clash with a framework type because System.Net.Mail is not
        /// imported. The value is a StmpClientEnum.
        /// </summary>
        [Description("Welcher SMTP-Client soll verwendet werden: Default-.Net oder MailKit?")]
        public override StmpClientEnum SmtpClient { get; set; }
        
        /// <summary>
        /// Free text holding a printer name. An empty value is accepted, and the printer is not
        /// looked up here.
        /// </summary>
        [Description("Perf-Optimierung: Soll beim Listendruck die Nutzung eines bestimmten Druckers erzwungen werden? Bsp.: Microsoft XPS Document Writer")]
        public override string ListLabelPreferredPrinter { get; set; }
        
        /// <summary>
        /// One string that may hold several addresses. Their separator format is not defined in
        /// this class.
        /// </summary>
        [Description("Empfänger Email(s) für Honorarvertrags Review bei Mängel")]
        public override string LecturerContractReviewRecipient { get; set; }
        
        /// <summary>
        /// Uses the same PlanningUpdateRecipients type as CoursePlanningUpdateMailRecipients but is
        /// stored separately, so the two can differ.
        /// </summary>
        [Description("An wem soll beim Himterlegen einer Notiz in der Anwesenheitserfassung die Mail verschickt werden? Hier wird der Routingkey \"info.lecturer.datenote.update\" genutzt")]
        public override PlanningUpdateRecipients LecturerCourseDateNoteUpdateRecipients { get; set; }
        
        [Description("Sollen Dozenten eine Kopie des angenommenen Vertrags per E-Mail erhalten?")]
        public override bool ShouldSendCopyToLecturerOnApproveDocument { get; set; }


        /// <summary>
        /// The description defines three modes. With AllSubAttendees, sub-attendees without an
        /// address have their mails go to the main attendee.
        /// </summary>
        [Description("Bestimmt, ob eine separate Anmeldebestätigung an die Subteilnehmer gesendet werden soll. None: Nichts; SubAttendeesWithEmail: Nur Subteilnehmer mit einer E-Mail-Adresse; AllSubAttendees: Wie SubAttendeesWithEmail, aber Haupteilnehmer erhält alle E-Mails für Subteilnehmer ohne E-Mail-Adresse")]
        public override BookingConfirmationSubAttendeeMode SendBookingConfirmationToSubAttendees { get; set; }
 
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Replaces the default object.ToString, which would return the full type name. The
            // label is read from the HL alias on every call and is not cached.
            return HL.NotificationOptionsLabel;
        }
    }

    /// <summary>
    /// Same pattern as the notification class: attribute-only auto-property overrides of the base
    /// booking options, plus one forwarding member further down.
    /// </summary>
    [Description("Verhalten bei Verbuchung konfigurieren")]
    public class AnnotatedBookingOptions : BookingOptions
    {
        [Description("Text für Interne Notiz bei Neuanlage eines Teilnehmer-Datensatzes")]
        public override string NewPersonInternalNote { get; set; }

        /// <summary>
        /// A plain flag. The description limits it to the main billing recipient in the attendee
        /// master data.
        /// </summary>
        [Description("Darf Haupt-Rechnungsempfänger in Teilnehmer-Stammdaten überschrieben werden?")]
        public override bool OverwriteMainBillingRecipient { get; set; }

        [Description("Teilnehmersperre prüfen")]
        public override bool CheckBarredCustomers { get; set; }

        /// <summary>
        /// Chooses which source field signals a block. It only applies if CheckBarredCustomers is
        /// in effect, but this class does not enforce that.
        /// </summary>
        [Description("Privoria: Text in Sperrkennzeichen verursacht Sperre. Ansonsten wird das Feld Anmelde-Sperre verwendet.")]
        public override bool BarredByTeilKz { get; set; }
        
        /// <summary>
        /// Inverted wording: false, the bool default, keeps sub-attendees blocked when the main
        /// person or account holder is blocked.
        /// </summary>
        [Description("Legt fest, ob die Sperre der Haupt-Person oder des Kontoinhabers NICHT auf Sub-Teilnehmer angewendet wird. (Standard: Sub-Teilnehmer gelten als gesperrt, wenn die Haupt-Person oder der Kontoinhaber gesperrt ist.)")]
        public override bool IgnoreMainPersonBarredStatus { get; set; }

        /// <summary>
        /// Chooses between rejecting the registration and placing it on the interest list, as the
        /// description states.
        /// </summary>
        [Description("Wie soll mit gesperrten Teilnehmer verfahren werden? Fehler bei Anmeldung oder Anmeldung auf Interessentenliste")]
        public override BarredCustomersHandlingStrategyEnum BarredCustomersHandlingStrategy { get; set; }

        [Description("Wartelistenbuchung deaktivieren")]
        public override bool DisableWaitingList { get; set; }

        /// <summary>
        /// Separate from DisableWaitingList, so it can be set while general waiting-list booking
        /// stays enabled.
        /// </summary>
        [Description("Wartelistenbuchung für angefangene Kurse deaktivieren")]
        public override bool DisableWaitingListForStartedCourses { get; set; }
        
        [Description("Soll der Kurs trotz vorhandener Warteliste weiterhin über das Internet buchbar sein?")]
        public override bool WaitingListDoesNotBlockFreeSeats { get; set; }
        
        [Description("Sollen begonnene Kurse automatisch auf nicht buchbar gesetzt werden?")]
        public override bool LockStartedCourses { get; set; }
        
        /// <summary>
        /// Only switches which of two error messages is reported when the period has expired and
        /// the course is full.
        /// </summary>
        [Description("Soll bei abgelaufener Anmeldefrist und keinen freien Plätzen die Fehlermeldung 'Ausgebucht' zurückgegben werden? Bei 'False' wird der Fehler 'Anmeldefrist abgelaufen' ausgegeben.")]
        public override bool WaitingListOverBookingPeriodExpiredError { get; set; }

        /// <summary>
        /// Used when a web registration carries no payment method. Like the codes below, it is free
        /// text that must match the entries expected in the Zahlart field.
        /// </summary>
        [Description("Standard-Zahlform, die verwendet wird, falls in Internetanmeldung keine Zahlform übergeben wird.")]
        public override string FallbackPaymentMethod { get; set; }

        /// <summary>
        /// A short code string. No list of allowed codes is checked here.
        /// </summary>
        [Description("Eintrag für Lastschrift in Zahlart, z.B. L")]
        public override string DebitPaymentMethod { get; set; }

        [Description("Eintrag für Überweisung in Zahlart, z.B. U")]
        public override string BankTransferPaymentMethod { get; set; }

        [Description("Eintrag für EPayment in Zahlart, z.B. L")]
        public override string EpaymentPaymentMethod { get; set; }

        [Description("Privoria: Eintrag für Belegnummer (Belegung, Zahlung) bei Zahlform 'Epayment'")]
        public override string EpaymentReceiptText { get; set; }

        [Description("Privoria: Eintrag für KONTO (Zahlung) bei Zahlform 'Epayment' für Ist Verbuchung")]
        public override string EpaymentAccountNumber { get; set; }

        [Description("Privoria: Strategie zum Speichern der KontNr")]
        public override EpaymentAccountNumberHandlingStrategyEnum EpaymentAccountNumberHandlingStrategy { get; set; }

        /// <summary>
        /// A short code for the Anmeldeart field, stored exactly as typed.
        /// </summary>
        [Description("Eintrag in Feld Anmeldeart, z.B. I oder W für Internet/Web")]
        public override string BookingSource { get; set; }

        /// <summary>
        /// The description documents a {0} placeholder for the Tan, so this is expected to be used
        /// as a format string.
        /// </summary>
        [Description("Eintrag in das Feld Interne Notiz bei Internetanmeldung. Kann mit {0} auf Tan zugreifen. Bsp: 'Internetanmeldung (Tan={0})'")]
        public override string BookingNote { get; set; }

        [Description("Privoria-Verhalten: Prefix für Texte in externe Notiz-Feld setzen, damit besser nach Anmeldung mit Text in ext. Notiz gesucht werden kann.")]
        public override string ExternalNotePrefix { get; set; }

        /// <summary>
        /// The property keeps the exact name declared in the base type, because an override must
        /// match it to compile.
        /// </summary>
        [Description("Sind Ermäßigungen möglich?")]
        public override bool DisableDicounts { get; set; }

        /// <summary>
        /// A whole number of months, used only when no period is given. It is not range-checked.
        /// </summary>
        [Description("Wenn kein Zeitraum angegeben wird, wie viele Monate soll die Ermäßigung gültig sein?")]
        public override int FallbackDiscountMonths { get; set; }

        [Description("Sollen die Internetanmeldungen im Dateisystem speichert werden?")]
        public override bool ShouldArchiveOrders { get; set; }
        
        /// <summary>
        /// Attribute order has no meaning in C#, so putting Editor before Description here works
        /// the same as the reverse order used elsewhere.
        /// </summary>
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Verzeichnis zum Speichern der Internetanmeldungen")]
        public override string OrderArchiveDirectory { get; set; }

        [Description("Wie soll der Unterordner zum Speichern der Internetanmeldungen generiert werden?")]
        public override PathStrategy OrderArchivePathStrategy { get; set; }

        /// <summary>
        /// The description names two modes, OverwriteMain and Append, for handling an additional
        /// bank account.
        /// </summary>
        [Description(
            "Verhalten bei Bankkonten: Soll ein neues zusätzliches Bankkonten automatisch als neues Hauptkonto erfasst (Option: OverwriteMain) oder einfach an die Liste der bestehenden Konto angehängt (Option: Append) werden ?"
        )]
        public override BankHandlingMode BankHandlingMode { get; set; }

        [Description("Sollen die Bankinformationen fest als abweichender Zahlweg in der Belegung gespeichert werden? (Nur PrivoriaSQL)")]
        public override bool SaveBankAccountToRegistration { get; set; }

        /// <summary>
        /// This setting and the three after it share one enum type but are stored separately, so
        /// each of the four free fields can be assigned its own use.
        /// </summary>
        [Description(
            "Privoria-Verhalten Zusatzfelder in Belegung: Soll in Feld 1 die Tan oder der Anmeldemodus eingetragen werden?"
        )]
        public override PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField1Usage { get; set; }

        [Description(
            "Privoria-Verhalten Zusatzfelder in Belegung: Soll in Feld 2 die Tan oder der Anmeldemodus eingetragen werden?"
        )]
        public override PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField2Usage { get; set; }

        [Description(
            "Privoria-Verhalten Zusatzfelder in Belegung: Soll in Feld 3 die Tan oder der Anmeldemodus eingetragen werden?"
        )]
        public override PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField3Usage { get; set; }

        [Description(
            "Privoria-Verhalten Zusatzfelder in Belegung: Soll in Feld 4 die Tan oder der Anmeldemodus eingetragen werden?"
        )]
        public override PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField4Usage { get; set; }

        /// <summary>
        /// Not nullable, so an unset value reads 0 rather than null.
        /// </summary>
        [Description("Privoria-spezifisch: Zusatzgebühr für Zahlung mit Überweisung? Hier muss der Gebühren-Schlüssel eingetragen werden.")]
        public override int ExtraFeeForBankTransferId { get; set; }

        /// <summary>
        /// Works with RevisitReservationAfterDays below. The day count is a plain int with no range
        /// check.
        /// </summary>
        [Description("Automatische An- oder Abmeldung bei einer Reservierung?")]
        public override AutoReservationMode RevisitReservationAction { get; set; }

        [Description("Nach wie vielen Tagen nach einer Reservierung soll die automatische An-/Abmeldung durchgeführt werden?")]
        public override int RevisitReservationAfterDays { get; set; }

        /// <summary>
        /// Stored independently of CreateInvoicesOnAcceptPayment and IgnoreReservationExpiry. The
        /// class enforces no combination of these settings.
        /// </summary>
        [Description("Sollen Anmeldung mit der Zahlform 'Epayment' bis zur Zahlung als Reservierung geführt werden?")]
        public override bool EpaymentRequiresReservation { get; set; }

        [Description("Beim bezahlen von Epayment Buchungen soll eine Rechnungsnummer erstellt werden.")]
        public override bool CreateInvoicesOnAcceptPayment { get; set; }

        [Description("Privoria-spezifisch: Sollen Abgelaufende Reservierungen trotzdem gültig sein?")]
        public override bool IgnoreReservationExpiry { get; set; }

        [Description("Ist es erlaubt einzelne Teilnehmer einer Reservierung zu bestätigen. (AutoConfirmReservation)")]
        public override bool AllowPartialReservationConfirmation { get; set; }
        
        [Description("Soll der Anmeldezeitraum (Anmeldebeginn und -schluss) bei der Ermittlung des Kurstatus ignoriert werden?")]
        public override bool IgnoreRegistrationDeadlines { get; set; }

        /// <summary>
        /// Chooses the processing strategy. OrderXmlDirectory below is a plain string without the
        /// folder-picker editor.
        /// </summary>
        [Description("Strategie zum verarbeiten der Order.")] 
        public override OrderProcessingStrategy OrderProcessingStrategy { get; set; }

        [Description("Pfad zum Speichern von XML Orders.")]
        public override string OrderXmlDirectory { get; set; }
        
        /// <summary>
        /// This and the other ErrorPriority settings are nullable ints, so a missing value stays
        /// distinguishable from 0. Each sets the sort position of one course-availability error.
        /// </summary>
        [Description("Sortierreihenfolge Fehler: Kurs ausgefallen")]
        public override int? ErrorPriorityCouseCancelled { get; set; }
            
        [Description("Sortierreihenfolge Fehler: Kurs beendet")]
        public override int? ErrorPriorityCourseCompleted { get; set; }
            
        [Description("Sortierreihenfolge Fehler: TN_MAX=0 (keine Teilnehmer erlaubt)")]
        public override int? ErrorPriorityNoParticipantsAllowed { get; set; }
            
        [Description("Sortierreihenfolge Fehler: Kurs nicht online buchbar.")]
        public override int? ErrorPriorityNotBookableOnline { get; set; }
            
        [Description("Sortierreihenfolge Fehler: Anmeldephase noch nicht begonnen")]
        public override int? ErrorPriorityRegistrationNotBegun { get; set; }
            
        [Description("Sortierreihenfolge Fehler: Anmeldephase beendet")]
        public override int? ErrorPriorityRegistrationDeadlineExpired { get; set; }

        [Description("Sortierreihenfolge Fehler: Kurs bereits angefangen")]
        public override int? ErrorPriorityDisabledAfter1stDate { get; set; }
            
        [Description("Sortierreihenfolge Fehler: Kurs aufgrund nicht buchbarer Unterkurse ebenfalls nicht buchbar.")]
        public override int? ErrorPrioritySubmodulesNotAvailable { get; set; }

        /// <summary>
        /// When true, the description says FeesRoudingMode is ignored. Both values are still stored
        /// independently.
        /// </summary>
        [Description("Rundungsmodus aus GRUNDSYS verwenden und Wert aus 'FeesRoudingMode' ignorieren.")]
        public override bool UseSystemRoundingMode { get; set; }

        [Description("Rundungsmodus für Gebühren in Privoria. (Wird aus GRUNDSYS geladen.)")]
        public override FeesRoudingMode FeesRoudingMode { get; set; }

        [Description("Modus zum Verbuchen von Eltern-Kind-Anmeldungen: Normal oder Einzelanmeldung.")]
        public override ParentChildMode ParentChildMode { get; set; }
        
        [Description("Modus zum Verhalten bei Mehrfachanmeldungen: Soll der Haupt-Teilnehmer wie eine Firma behandelt werden?")]
        public override MultipleRegistrationsOwnerMode MultipleRegistrationsOwnerMode { get; set; }

        /// <summary>
        /// A long rather than an int, so prefixes beyond the int range fit. Null means no prefix is
        /// configured.
        /// </summary>
        [Description("Präfix für Kassenzeichen")]
        public override long? PrefixInvoiceNumber { get; set; }

        /// <summary>
        /// The description names Mod11 as the processing mode for Kassenzeichen.
        /// </summary>
        [Description("Modus zum Verarbeiten von Kassenzeichen: Mod11")]
        public override InvoiceNumberProcessor InvoiceNumberProcessor { get; set; }

        /// <summary>
        /// This flag and StoreDebtorNumberInPerson are separate switches for two different numbers.
        /// </summary>
        [Description("Soll Kassenzeichen in Teilnehmer gespeichert und bei künftigen Anmeldungen werden? (Privoria)")]
        public override bool StoreInvoiceNumberInPerson { get; set; }

        [Description("Soll DebitorenNextId aus Grundsys in Teilnehmer gespeichert und bei künftigen Anmeldungen werden? (Privoria)")]
        public override bool StoreDebtorNumberInPerson { get; set; }

        [Description("Pfad zum Archivieren der Attachments.")]
        public override string AttachmentDirectory { get; set; }

        /// <summary>
        /// Unlike the auto-property overrides around it, this one forwards both accessors to base.
        /// Any logic in the base getter and setter keeps running, and the value stays in the base
        /// class's storage.
        /// </summary>
        [Description("Sollen kurzspezifische Ermäßigungen erlaubt sein? (Anpassungen in SQL-Template könnten ebenfalls erforderlich sein.")]
        public override bool EnableCourseSpecificDiscounts
        {
            get => base.EnableCourseSpecificDiscounts;
            set => base.EnableCourseSpecificDiscounts = value;
        }

        /// <summary>
        /// Nullable. A value names a template revenue record by ID, and null leaves the feature
        /// unset.
        /// </summary>
        [Description("Ermäßigung: Sollen Ermäßigungen in einen gesonderten Gebühren-Datensatz gespeichert werden? => ID von Ertrags-Datensatz angegeben, der als Vorlage dienen soll. (LISSY)")]
        public override int? DiscountFeeTemplateId { get; set; }

        /// <summary>
        /// When set, this ID is written as the third party in Zahlung_Ext, according to the
        /// description.
        /// </summary>
        [Description("Wenn gesetzt wird diese id in der Tabelle Zahlung_Ext als Drittanbieter eingetragen.")]
        public override int? EpaymentThirdPartyId { get; set; }

        /// <summary>
        /// This is nullable, and null means no length is configured. Together with the prefix, a
        /// length of 8 and the prefix "CYVIVAN2019-" give a code made of the prefix plus eight
        /// generated characters.
        /// </summary>
        [Description("Reservierung mit Zugangs-Code: Länge von Zugangs-Code.")]
        public override int? GenerateAccessCodeLength { get; set; }

        /// <summary>
        /// The prefix is free text. Nothing here checks that it is set whenever a code length is
        /// configured.
        /// </summary>
        [Description("Reservierung mit Zugangs-Code: Präfix, z.b. 'CYVIVAN2019-'")]
        public override string GenerateAccessCodePrefix { get; set; }

        /// <summary>
        /// Names the extra field by its string name, for example FELD1. The name is not checked
        /// against any schema here.
        /// </summary>
        [Description("Reservierung mit Zugangs-Code: Name von Zusatzfeld, in dem der Code gespeichert werden soll, z.B. 'FELD1'")]
        public override string GenerateAccessCodeFieldname { get; set; }

        /// <summary>
        /// Nullable. Null means no limit is configured, which is distinct from a limit of 0.
        /// </summary>
        [Description("Maximale Anzahl an Reservierungen mit Zugangs-Code pro Firma.")]
        public override int? AccessCodeReservationLimit { get; set; }
        
        /// <summary>
        /// This is a status code string that overrides the default cancellation status "S" in
        /// Privoria. It is written as entered.
        /// </summary>
        [Description("Status für Stornierung ohne Gebühr (Default Privoria: S)")]
        public override string OverrideCancellationStatus { get; set; }
        
        /// <summary>
        /// Pairs with OverrideCancellationStatus above, one status for cancellation without fees
        /// and one for cancellation with fees.
        /// </summary>
        [Description("Status für Stornierung mit Gebühr (Default Privoria: Z)")]
        public override string OverrideCancellationStatusWithFees { get; set; }
        
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Same approach as the notification class, using the booking label from the HL alias.
            return HL.BookingOptionsLabel;
        }
    }

    /// <summary>
    /// Connection settings for retrieving orders from a POP3 mailbox. The int members carry an
    /// IntConverter so that text typed in a designer is converted to a number.
    /// </summary>
    [Description("Einstellungen zur Email-Import von LISSY.Web-Internetanmeldungen")]
    public class AnnotatedPop3LegacyImportOrderOptions : Pop3LegacyImportOrderOptions
    {
        /// <summary>
        /// The description notes that this setting is normally not needed.
        /// </summary>
        [Description("Soll der Email-Import aktiviert werden? Achung: Diese Einstellung ist normalerweise nicht notwendig.")]
        public override bool Enabled { get; set; }

        [Description("Pop3-Server")]
        public override string Server { get; set; }

        /// <summary>
        /// IntConverter converts between the edited text and the int. Non-numeric input fails
        /// conversion in the designer rather than reaching the property.
        /// </summary>
        [Description("Port")]
        [TypeConverter(typeof(IntConverter))]
        public override int Port { get; set; }

        [Description("Benutzername")]
        public override string User { get; set; }
        
        /// <summary>
        /// PasswordPropertyText(true) only masks how the value is displayed. The property still
        /// holds the password as a plain string.
        /// </summary>
        [Description("Passwort")]
        [PasswordPropertyText(true)]
        public override string Password { get; set; }
        
        /// <summary>
        /// The unit is not stated in the description or in this class.
        /// </summary>
        [Description("Timeout")]
        [TypeConverter(typeof(IntConverter))]
        public override int Timeout { get; set; }

        /// <summary>
        /// A plain flag. It does not change Port, so the port must be set to match SSL or non-SSL
        /// use.
        /// </summary>
        [Description("SSL")]
        public override bool UseSSL { get; set; }

        /// <summary>
        /// Given in minutes, and like the other ints here it is converted from text by
        /// IntConverter.
        /// </summary>
        [Description("Intervall in Minuten, mit dem Nachrichten von Pop3-Account abgeholten werden.")]
        [TypeConverter(typeof(IntConverter))]
        public override int PollingIntervalMin { get; set; }
        
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Returns the POP3 section label, so this object's string form is that label rather
            // than the type name.
            return HL.Pop3LegacyImportOrderOptionsLabel;
        }
    }
}
