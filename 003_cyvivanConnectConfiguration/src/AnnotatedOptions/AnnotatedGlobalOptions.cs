/*
 * Subclasses GlobalOptions to attach Description and Browsable metadata and a localized ToString
 * label to the service-wide settings: culture, cache and session lifetimes, database logging,
 * mail, error reporting, updates and statistics. Every override is an auto-property with its own
 * backing field. The base accessors are therefore not used, and a new instance starts each setting
 * at false, 0 or null.
 */
using System.ComponentModel;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.Configuration.Localization;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Globale Einstellungen")]
    public class AnnotatedGlobalOptions : GlobalOptions
    {
        [Description("Standart-Werte für Culture überschreiben. Normalerweise wird aktuelle Sprach-Einstellung des Betriebsystems verwendet.")]
        public override string DefaultCulture { get; set; }

        [Description("Caching für Kurse deaktivieren. Kurse werden standardmäßig für 10 Minuten im Cache vorgehalten, damit Sie während der Validierung und Buchung im Warenkorb nicht mehrfach neu geladen werden.")]
        public override bool DisableCourseCache { get; set; }

        [Description("Caching für Personendaten deaktivieren. Personendaten werden standardmäßig für 10 Minuten im Cache vorgehalten, damit Sie während der Validierung und Buchung im Warenkorb nicht mehrfach neu geladen werden.")]
        public override bool DisablePersonCache { get; set; }

        [Description("Sollen alle Fehler in der lokalen Datenbank in der Tabelle ITEM_REQUESTLOGS gespeichert werden? Achtung: Diese Einstellung kann die Größe der Datenbank stark erhöhen.")]
        public override bool LogErrorsToDb { get; set; }

        [Description("Sollen alle schreibenden Anfragen (Anmeldungen, Benutzerdatenänderungen) in der Tabelle ITEM_REQUESTLOGS der lokalen Datenbank protokolliert werden?")]
        public override bool LogWriteRequestsToDb { get; set; }

        /// <summary>
        /// 0 is the value an unassigned instance holds, so by the described rule the cache lifetime
        /// then falls back to 10 minutes; a setting of 30 keeps objects for 30 minutes.
        /// </summary>
        [Description("Wie lange sollen Personen- und Kurs-Objekte im Cache gehalten werden (in Minuten)? Bei Null wird auf 10 Minuten zurückgefallen.")]
        public override int CacheExpiryMin { get; set; }

        /// <summary>
        /// Same zero rule: 0 yields the one-hour fallback, and 90 gives a 90-minute session.
        /// </summary>
        [Description("Wie lange sollen Sessions gültig sein (in Minuten)? Bei Null wird auf 1 h zurückgefallen.")]
        public override int SessionExpiryMin { get; set; }

        [Description("Soll der Email-Versand deaktiviert werden? In diesem Fall werden ausgehende Emails zwar zum Versand markiert, aber noch nicht verarbeitet.")]
        public override bool DisableMailService { get; set; }

        [Description("Soll die automatische Meldung von Fehlern deaktiviert werden?")]
        public override bool DisableErrorsToMq { get; set; }

        [Description("Sollen automatische Updates deaktiviert werden?")]
        public override bool DisableAutoUpdates { get; set; }

        [Description("Soll die Mandantenfähigkeit (aktuell nur LISSY) genutzt werden? (Einstellung wird aus DB ausgelesen...)")]
        [Browsable(false)]
        public override bool EnableMultiTenancy { get; set; }


        [Description("Experten-Modus: Soll die Prüfung der Benutzerrechte beim automatischen Neustart des Dienstes übersprungen werden?")]
        public override bool SkipPermissionCheckOnRestart { get; set; }

        [Description("Welches Statistik wird genutzt.")]
        public override CourseStatisticType CourseStatisticType { get; set; }

        /// <summary>
        /// Returns the localized label instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return Localization_Settings.GlobalOptionsLabel;
        }
    }
}
