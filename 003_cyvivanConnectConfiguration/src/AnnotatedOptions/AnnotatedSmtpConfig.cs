/*
 * Adds German help texts to SmtpConfig's mail-server connection data for an editor. The password
 * is masked, and text for Port and Timeout passes through IntConverter. ToString supplies a
 * caption from Localization_Settings.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Verbindungsdaten für Mailversand")]
    public class AnnotatedSmtpConfig : SmtpConfig
    {
        [Description("IP/Hostname von SMTP-Server")]
        public override string Server { get; set; }

        [Description("Port")]
        [TypeConverter(typeof(IntConverter))]
        public override int Port { get; set; }

        [Description("Benutzer")]
        public override string User { get; set; }

        [Description("Passwort")]
        [PasswordPropertyText(true)]
        public override string Password { get; set; }

        [Description("Timeout")]
        [TypeConverter(typeof(IntConverter))]
        public override int Timeout { get; set; }

        /// <summary>
        /// Per its help text, the mail server must support SSL for this setting to work.
        /// </summary>
        [Description("SSL verwenden. Muss von Mail-Server unterstützt werden")]
        public override bool UseSSL { get; set; }

        /// <summary>
        /// Per the help text, this only takes effect when MailKit is the selected SMTP client; that
        /// selection is not made in this class.
        /// </summary>
        [Description("Nur bei Verwendung von SmtpClient = MailKit: Soll die Validierung der SSL-Zertifikats deaktiviert werden?")]
        public override bool IgnoreCertificates { get; set; }

        [Description("Keine MessageId generieren.")]
        public override bool SkipMessageId { get; set; }

        public override string ToString()
        {
            return Localization_Settings.SmtpConfigLabel;
        }
    }
}
