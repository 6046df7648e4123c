/*
 * Carries a concrete email as a data contract: sender and recipient strings, subject and body,
 * attachment descriptions, format flags and optional push notification settings. Member orders 0
 * to 12 fix the serialized sequence, so new members take the next number.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Parameters for email message
    /// </summary>
    [DataContract]
    public class EmailMessage
    {
        [DataMember(Order = 0)]
        public string From { get; set; }

        [DataMember(Order = 1)]
        public string ReplyTo { get; set; }

        [DataMember(Order = 2)]
        public string To { get; set; }

        [DataMember(Order = 3)]
        public string Cc { get; set; }

        [DataMember(Order = 4)]
        public string Bcc { get; set; }

        [DataMember(Order = 5)]
        public string Subject { get; set; }

        [DataMember(Order = 6)]
        public string Body { get; set; }


        /// <summary>
        /// Each entry is an AttachmentTemplate, the same attachment description type that
        /// EmailTemplate uses.
        /// </summary>
        [DataMember(Order = 7)]
        public List<AttachmentTemplate> Attachments { get; set; }

        [DataMember(Order = 8)] public string Filename { get; set; }

        [DataMember(Order = 9)] public bool IsHtml { get; set; }

        [DataMember(Order = 10)] public bool InlineCss { get; set; }

        [DataMember(Order = 11)] public bool UseBulkSender { get; set; }

        [DataMember(Order = 12)]
        public PushNotificationOptions PushNotification { get; set; }
    }
}
