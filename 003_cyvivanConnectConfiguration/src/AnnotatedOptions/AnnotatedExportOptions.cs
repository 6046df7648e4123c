/*
 * Subclasses ExportOptions to attach Description, PasswordPropertyText and a localized ToString
 * label to the export settings. These cover the MQ connection and credentials, on/off switches
 * paired with cron schedules, message batch sizes, the SQL timeout and content-mapping choices.
 * Most overrides are auto-properties with their own backing fields, which bypass the base
 * accessors and start at false, null or 0 on a new instance whatever the base initializes.
 * RecomputeCourseFees, EnableOrganizationsExport, DisableSharedConfigExport,
 * SharedConfigExportSchedule and SuppressFillInCourseDate instead forward to base and keep its
 * storage.
 */
using System;
using cyvivan.Connect.ServiceModel;
using System.ComponentModel;
using cyvivan.Connect.Configuration.Localization;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Einstellungen um Datenexport")]
    public class AnnotatedExportOptions : ExportOptions
    {
        [Description("MQ-Export aktivieren")]
        public override bool Enabled { get; set; }

        [Description("Username für meinevhs")]
        public override string UploadUserName { get; set; }

        /// <summary>
        /// PasswordPropertyText only asks the editor to mask the text; the value itself is held
        /// here as an ordinary string.
        /// </summary>
        [Description("Passwort für meinevhs-upload")]
        [PasswordPropertyText(true)]
        public override string UploadPassword { get; set; }

        /// <summary>
        /// Nested RabbitMqConfig object; it is null on a new instance because the auto-property has
        /// no initializer.
        /// </summary>
        [Description("Abweichender RabbitMQ-Server.")]
        public override RabbitMqConfig ExportMqServer { get; set; }

        [Description("Export nach V3-API? V-Host für Export wird zu `v3_global?`.")]
        public override bool ExportToV3 { get; set; }

        [Description("Differentielles Kurs-Update aktivieren")]
        public override bool EnableScheduledDiffCourseUpdate { get; set; }

        [Description("Cron-Ausdruck für differentielles Kurs-Update, z.B. '*/5 * * * *'=>alle 5 Minuten")]
        public override string DiffCourseUpdateSchedule { get; set; }

        [Description("Vollständigen Kurs-Export aktivieren. Legt kompletten Datenbestand auf der Homepage neu an und ist daher vorzugsweise nachts durchzuführen.")]
        public override bool EnableScheduledFullCourseUpdate { get; set; }

        [Description("Cron-Ausdruck für vollständigen Kurs-Export, z.B. '0 2 * * *'=>einmal täglich um 2.00 Uhr.")]
        public override string FullCourseUpdateSchedule { get; set; }

        [Description("Status-Export aktivieren")]
        public override bool EnableScheduledFullCourseStatusUpdate { get; set; }

        [Description("Cron-Ausdruck für Status-Kurs, z.B. '*/5 * * * *'=>alle 5 Minuten")]
        public override string FullCourseStatusUpdateSchedule { get; set; }

        [Description("Bild-Export aktivieren")]
        public override bool EnableDiffImageUpload { get; set; }

        [Description("Cron-Ausdruck für Bild-Export, z.B. '30 2 * * *'=>einmal täglich um 2.30 Uhr.")]
        public override string DiffImageUploadSchedule { get; set; }
        
        [Description("Full-Kontakt-Export aktivieren")]
        public override bool EnableFullContactExport { get; set; }

        [Description("Diff-Kontakt-Export aktivieren")]
        public override bool EnableDiffContactExport { get; set; }

        /// <summary>
        /// '0 4 * * 0' reads minute 0, hour 4, any day, any month, weekday 0, and cron counts
        /// Sunday as 0.
        /// </summary>
        [Description("Cron-Ausdruck für Kontakt-Export, z.B. '0 4 * * 0'=> jeden Sonntag um 4:00 Uhr.")]
        public override string FullContactExportSchedule { get; set; }

        [Description("Cron-Ausdruck für Kontakt-Export, z.B. '30 2 * * *'=>alle 40 Minuten")]
        public override string DiffContactExportSchedule { get; set; }

        [Description("Anzahl der Kurse pro MQ-Nachricht bei vollständigem Export, z.B. 100.")]
        public override int FullExportPackageSize { get; set; }

        [Description("Anzahl der Kurse pro MQ-Nachricht bei differentiellem Export, z.B. 10.")]
        public override int DiffExportPackageSize { get; set; }

        [Description("Anzahl der Kurse pro MQ-Nachricht bei Status-Export, z.B. 1000.")]
        public override int StatusExportPackageSize { get; set; }

        [Description("Wie soll Titel aus Privoria aufgeplittet werden? Title+Subtitle oder Title+Subtitle+ContentPre")]
        public override SplitTitleStrategy SplitTitleStrategy { get; set; }

        /// <summary>
        /// No initializer sets the stated 60-second standard here, so an unassigned instance holds
        /// 0, and any fallback must come from the code that reads the value.
        /// </summary>
        [Description("Datenbanktimeout für Kursexport-Statements in Sekunden. Standard: 60s")]
        public override int ExportSqlCommandTimeout { get; set; }

        [Description("Eindeutiges lokales Kennzeichen für Kurs-Export. Nur erforderlich, wenn mehrere Dienste mit unterschiedlichen Exportkonfigurationen auf einer Datenbank arbeiten. Bsp.: LIVE=0, PLANUNG=1")]
        public override int ExportTarget { get; set; }

        [Description("Privoria: Sollen lokalisierte Texte aus der Lasche Programmheft auf die Homepage übertragen werden?")]
        public override bool ExportLocalizedContents { get; set; }

        [Description("Privoria: Sollen bei der Übertragung der lokalisierten Texte fehlende Lokalisierung durch leere Texte ersetzt werden? Ansonsten wird die ursprüngliche deutsche Version ausgegeben.")]
        public override bool RemoveUnlocalizedContents { get; set; }

        /// <summary>
        /// Both booking-state fallbacks are BookableEnum values and start at the enum's zero value
        /// on a new instance, since neither auto-property has an initializer.
        /// </summary>
        [Description("Welcher Buchungsstatus soll übertragen werden, wenn ein Kurs grundsätzlich buchbar ist, aber keine Internetanmeldung erlaubt ist? ByPhone, InPerson?")]
        public override BookableEnum DefaultBookingState { get; set; }

        [Description("Welcher Buchungsstatus soll übertragen werden, wenn der Anmeldeschluss für einen Kurs abgelaufen ist, und keine anderen Fehler vorliegen?")]
        public override BookableEnum DefaultStateAfterRegistrationDeadline { get; set; }
         
        /// <summary>
        /// Negated flag: leaving it false, which is the default for a new instance, keeps the
        /// nightly jobs on a randomized minute.
        /// </summary>
        [Description("Sollen die nächtlichen Exporte NICHT mit einer zufälligen Minute durchgeführt werden?")]
        public override bool DisableRandomizedCronJobs { get; set; }

        /// <summary>
        /// Nullable, so "not set" (null) stays distinct from a threshold of 0.
        /// </summary>
        [Description("Grenzwert für die Anzahl der freien Plätze, ab wann die Ampel auf Gelb (wenige Plätze frei) umgeschaltet werden soll.")]
        public override int? DefaultFewSeatsLeftThreshold { get; set; }

        /// <summary>
        /// Forwards to the base property instead of using a backing field of its own, so values and
        /// defaults held by ExportOptions stay in effect. The nullable bool keeps "unset" (null)
        /// apart from an explicit false.
        /// </summary>
        [Description("Sollen die Summen für Kurs-Gebühren beim Kurs-Export aus den einzelnen Gebührenpositionen neu berechnet werden? (Pseudo-Code: Sum(CourseFee.RegularFee) vs. CourseDetails.RegularFee). Standard: True (= Neu berechnen)")]
        public override bool? RecomputeCourseFees { get => base.RecomputeCourseFees; set => base.RecomputeCourseFees = value; }

        [Description("Sollen beim Voll-Export auch Firmen- bzw. Veranstalter-Daten exportiert werden? (Nur in Verbindung mit Veranstalter-Portal nutzbar.)")]
        public override bool EnableOrganizationsExport { get => base.EnableOrganizationsExport; set => base.EnableOrganizationsExport = value; }

        [Description("Soll der automatische Konfigurations-Export deaktiviert werden? (Nicht empfohlen.)")]
        public override bool DisableSharedConfigExport { get => base.DisableSharedConfigExport; set => base.DisableSharedConfigExport = value; }

        /// <summary>
        /// '0 22 * * 0' means minute 0, hour 22, weekday 0, which is Sunday.
        /// </summary>
        [Description("Cron-Ausdruck für Konfigurationsexport, z.B. '0 22 * * 0' => jeden Sonntag um 22:00 Uhr.")]
        public override string SharedConfigExportSchedule { get => base.SharedConfigExportSchedule; set => base.SharedConfigExportSchedule = value; }

        [Description("KEINEN Ersatz-Termin aus Kursbeginn/-ende generieren, wenn keine Termine im Kurs vorliegen")]
        public override bool SuppressFillInCourseDate { get => base.SuppressFillInCourseDate; set => base.SuppressFillInCourseDate = value; }

        [Description("Maximale Dateigröße in MB von original Bilddateien (vor Verkleinerung).")]
        public override int? MaxOriginalImageSize { get; set; }

        [Description("Kunde nimmt an der cyvivanKOOP Cooperation Teil und aktiviert die entsprechenden Exporte.")]
        public override bool EnableV2GCooperation { get; set; }

        [Description("Export von lokalen Anmeldungen aus einem Portal wird aktiviert.")]
        public override bool EnablePortalRegistrationsExport { get; set; }

        /// <summary>
        /// Cron string like the other schedules, paired with EnablePortalRegistrationsExport above.
        /// </summary>
        [Description("Schedule für Portal Registration Export.")]
        public override string PortalRegistrationsExportSchedule { get; set; }

        /// <summary>
        /// Returns the localized label, so the object shows as readable text rather than its type
        /// name wherever it is converted to a string, for instance as a nested entry in an editor.
        /// </summary>
        public override string ToString()
        {
            return Localization_Settings.ExportOptionsLabel;
        }
    }
}
