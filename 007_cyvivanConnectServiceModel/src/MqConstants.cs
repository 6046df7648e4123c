/*
 * Names shared by message queue producers and consumers: exchanges, virtual host names, a queue
 * argument key, message header keys and queue names. Both sides must use the same strings, so
 * changing a value here breaks messaging with any process still built against the old one.
 */
namespace cyvivan.Connect.ServiceModel;

public static class MqConstants
{
    public const string DEFAULT_EXCHANGE = "";
    public const string EXCHANGE = "mx.servicestack";
    public const string API_VIRTUAL_HOST_V2 = "v2_global";  // VirtualHostname on request.Headers to access MqQueue
    public const string API_VIRTUAL_HOST_V3 = "v3_global";  // VirtualHostname on request.Headers to access MqQueue

    public static class Args
    {
        public const string Ttl = "x-message-ttl";
    }

    public static class Headers
    {
        public const string TypeId = "__TypeId__";
        public const string UserName = "__User__";
        public const string Gzip = "__Gzip__";
    }

    public static class QueueNames
    {
        /// <summary>
        /// These two follow ServiceStack's mq:Type.inq queue naming, unlike the plain names below
        /// them.
        /// </summary>
        public const string COURSE_EXPORT_V2 = "mq:ExportResponseV2.inq";

        public const string ERROR_EXPORT = "mq:Exceptions.inq";

        public const string ORDER = "order";
        public const string CHAT = "chat";
        public const string COURSE = "course";
        public const string IMAGES = "images";
        public const string LOCATE = "locate";
        public const string CONTACTS = "contacts";
        /// <summary>
        /// The value is plural "configs" although the identifier is singular; only the value
        /// reaches the broker.
        /// </summary>
        public const string CONFIG = "configs";
        public const string EMAILS = "emails";
        /// <summary>
        /// The order and etc queues each have a one-way twin, named with an _oneway suffix.
        /// </summary>
        public const string ORDER_ONEWAY = "order_oneway";
        public const string MAINTENANCE = "maintenance";
        public const string REPORTS = "reports";
        public const string USER = "user";
        public const string LECTURER = "lecturer";
        public const string PING = "ping";
        public const string ETC = "etc";
        public const string ETC_ONEWAY = "etc_oneway";
        public const string AUTH = "auth";
        public const string NOTIFICATIONS = "notifications";
        /// <summary>
        /// The value drops the API prefix that the identifier carries.
        /// </summary>
        public const string API_PUSH_NOTIFICATIONS = "push_notifications";
        public const string COOP_PARTICIPANT_IMPORT = "coop_participants_import";
        public const string COOP_PARTICIPANT_EXPORT = "coop_participants_export";
        public const string PORTAL_REGISTRATIONS_EXPORT = "portal_registrations_export";
        public const string FEEDBACK = "feedback";
    }
}
