/*
 * Describes a reusable email template, keyed by Name and Culture, that can be read both as a data
 * contract and through XmlSerializer. For XML, Body is hidden and CDataBody stands in for it, so
 * the body text is written as a CDATA section and any markup inside it stays unescaped. The data
 * contract still uses Body directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Parameters for email message written down as template.
    /// </summary>
    [DataContract]
    public class EmailTemplate
    {
        [DataMember(Order = 0)]
        public string Name { get; set; }

        [DataMember(Order = 1)]
        public string Culture { get; set; }

        [DataMember(Order = 2)]
        public string From { get; set; }

        [DataMember(Order = 3)]
        public string ReplyTo { get; set; }

        [DataMember(Order = 4)]
        public string To { get; set; }

        [DataMember(Order = 5)]
        public string Cc { get; set; }

        [DataMember(Order = 6)]
        public string Bcc { get; set; }

        [DataMember(Order = 7)]
        public string Subject { get; set; }

        [DataMember(Order = 8)]
        [XmlIgnore]
        public string Body { get; set; }

        /// <summary>
        /// Exists only for XML serialization. It has no DataMember, so the data contract never sees
        /// it.
        /// </summary>
        [XmlText]
        [XmlElement("Body")]
        public XmlNode[] CDataBody
        {
            // Builds a fresh CDATA node from Body on each read, using a throwaway XmlDocument as
            // the node factory. A body of "<b>Hi</b>" is written as <![CDATA[<b>Hi</b>]]>.
            get
            {
                XmlDocument dummy = new XmlDocument();
                return new XmlNode[] { dummy.CreateCDataSection(Body) };
            }
            // Copies the text of the single node back into Body. Null clears Body, and any array
            // that does not hold exactly one node throws InvalidOperationException.
            set
            {
                if (value == null)
                {
                    Body = null;
                    return;
                }

                if (value.Length != 1)
                {
                    throw new System.InvalidOperationException(
                        string.Format("Invalid array length {0}", value.Length));
                }

                Body = value[0].Value;

            }
        }
        [DataMember(Order = 9)]
        public List<AttachmentTemplate> AttachmentsTemplates { get; set; }

        [DataMember(Order = 10)] public string DataContextType { get; set; }


        [DataMember(Order = 11)] public string Filename { get; set; }

        [DataMember(Order = 12)] public bool IsHtml { get; set; }

        [DataMember(Order = 13)] public bool InlineCss { get; set; }

        /// <summary>
        /// Body if provided as single tempalte instead of element inside mailmessage entry point.
        /// </summary>
        [DataMember(Order = 14)] public string BodyTemplate { get; set; }

        [DataMember(Order = 15)] public bool IsCustom { get; set; }

        [DataMember(Order = 16)]
        public PushNotificationOptions PushNotification { get; set; }
    }
}
