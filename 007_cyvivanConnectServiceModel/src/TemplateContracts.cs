using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// What every mail template can read besides its own data: the web site's links, the target
    /// system and the hints that switch template parts on.
    /// </summary>
    [DataContract]
    public class MailSettings
    {
        [DataMember]
        public ActionUrls ActionUrls { get; set; }

        [DataMember]
        public string TargetSystem { get; set; }

        [DataMember]
        public HashSet<string> TemplateHints { get; set; }

        [DataMember]
        public bool SendCouponsInSeparateMail { get; set; }

        /// <summary>
        /// Archive this mail (or not) whatever NotificationOptions.ShouldArchiveMails says; null
        /// leaves it to that option.
        /// </summary>
        [DataMember]
        public bool? ShouldArchiveMail { get; set; }
    }

    /// <summary>
    /// An HTML report template of the mails, by culture and name.
    /// </summary>
    [DataContract]
    public class MailReport
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Culture { get; set; }

        [DataMember]
        public string Content { get; set; }
    }

    /// <summary>
    /// A named text that mail templates insert.
    /// </summary>
    [DataContract]
    public class MailVariable
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Culture { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// A customer script; IsCustom marks one that replaces the built-in script of that name.
    /// </summary>
    [DataContract]
    public class Script
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public bool IsCustom { get; set; }
    }
}
