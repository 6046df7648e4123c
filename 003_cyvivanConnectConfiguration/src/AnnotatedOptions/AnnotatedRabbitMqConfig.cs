/*
 * Adds German help texts, password masking and integer conversion to the message-queue connection
 * settings of RabbitMqConfig so an editor can present them. Most properties are auto-property
 * overrides, whose values live in this class's own backing fields. DisableOneWayQueues and
 * ProxyEnableIPv6 forward to the base property instead. ToString returns a caption from
 * Localization_Settings.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Verbindung zu MQ-System konfigurieren")]
    public class AnnotatedRabbitMqConfig : RabbitMqConfig
    {
        [Description("IP/Hostname des MQ-Servers")]
        public override string Host { get; set; }

        [Description("Name des virtuellen Hosts, z.B. 'cyvivan-demohausen'")]
        public override string VirtualHost { get; set; }

        [Description("Benutzername für Zugriff auf MQ-Server, z.B. 'cyvivan-demohausen'")]
        public override string Username { get; set; }

        [Description("Passwort für Zugriff auf MQ-Server")]
        [PasswordPropertyText(true)]
        public override string Password { get; set; }

        [Description("Port")]
        [TypeConverter(typeof(IntConverter))]
        public override int Port { get; set; }

        [Description("Soll SSL aktiviert werden? ")]
        public override bool EnableSSL { get; set; }

        [Description("CommonName auf SSL-Zertifikat")]
        public override string SSLServerName { get; set; }

        /// <summary>
        /// A ushort limits the interval to 0..65535 seconds; the help text recommends 60 so that a
        /// firewall does not drop the idle connection.
        /// </summary>
        [Description("HeartBeatInterval in Sekunden. Empfohlen: 60 s. Verhindert, dass Firewall Verbindung kappt.")]
        public override ushort HeartBeatInterval { get; set; }

        [Description("Timeout für Verbindung zu MQ-Server.")]
        [TypeConverter(typeof(IntConverter))]
        public override int ConnectionTimeout { get; set; }

        [Description("IP/Hostname des Http-Proxyservers.")]
        public override string ProxyHost { get; set; }

        [Description("Port des Http-Proxyserver, z.B. 8080.")]
        [TypeConverter(typeof(IntConverter))]
        public override int ProxyPort { get; set; }

        [Description("Benutzername zur Anmeldung an Http-Proxyserver.")]
        public override string ProxyUsername { get; set; }

        [Description("Passwort zur Anmeldung an Http-Proxyserver.")]
        [PasswordPropertyText(true)]
        public override string ProxyPassword { get; set; }

        [Description("Experten-Einstellung: Sollen die OneWay-Queues zu Testzwecken bzw. während der Einrichtung deaktiviert werden?")]
        public override bool DisableOneWayQueues { get => base.DisableOneWayQueues; set => base.DisableOneWayQueues = value; }

        [Description("Darf zur Verbindung mit dem HTTP-Proxy IPv6 genutzt werden?")]
        public override bool ProxyEnableIPv6 { get => base.ProxyEnableIPv6; set => base.ProxyEnableIPv6 = value; }

        public override string ToString()
        {
            return Localization_Settings.RabbitMqConfigLabel;
        }
    }
}
