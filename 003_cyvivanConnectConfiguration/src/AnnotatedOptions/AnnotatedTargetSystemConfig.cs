/*
 * Adds German help texts to TargetSystemConfig's settings for reaching the course-administration
 * database. These cover the connection string, database type, program type, acting user,
 * transaction scope and command timeout. ToString yields a caption from Localization_Settings.
 */
using System.ComponentModel;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Einstellungen zur Verbindung zu Kursverwaltungsprogramm")]
    public class AnnotatedTargetSystemConfig : TargetSystemConfig
    {
        [Description("ConnectionString zur Datenbank des Verwaltungsprogramms\r\nPassword: Das Passwort wird versteckt. Entfernen Sie [hidden] und tragen dann das Passwort ein.")]
        [TypeConverter(typeof(PasswordConverter))]
        public override string ConnectionString { get; set; }

        [Description("Welches DBMS wird verwendet?\r\nMSSQL / ORACLE")]
        public override DbTypeEnum DbType { get; set; }

        [Description("Welcher Typ von Verwaltungsprogramm wird verwendet?\r\nPRIVORIA / LISSY")]
        public override TargetSystemEnum TargetType { get; set; }

        [Description("Benutzerkennung in Privoria, mit der Webservice operieren soll.")]
        public override string UserId { get; set; }

        /// <summary>
        /// The help text advises using Global only for testing, because running a whole
        /// registration in one transaction can cause deadlocks.
        /// </summary>
        [Description("Maximale mögliche Stufe für Datenbank-Transaktion.\r\nLokal (Standard): Bei Lokal werden nur Statements zum Generieren von IDs in Transaktionen ausgeführt.\r\nGlobal: Bei Global wird die gesamte Anmeldung in einer Transaktion durchgeführt. Diese kann zu Dead-Locks führen und ist daher nur zu Testzwecken zu verwenden.")]
        public override DbTransactionScope MaxDbTransactionScope { get; set; }

        [Description("Globaler Command-Timeout in Sekunden (Standard: 30s)")]
        public override int GlobalSqlCommandTimeout { get; set; }

        public override string ToString()
        {
            return Localization_Settings.TargetSystemConfigLabel;
        }
    }
}
