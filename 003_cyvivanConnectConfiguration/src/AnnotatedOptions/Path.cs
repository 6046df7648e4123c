/*
 * Provides editor-facing subclasses for folder entries and mail notification recipients.
 * AnnotatedFolder overrides each Folder property only to add Description, DisplayName and Editor
 * metadata, forwarding every get and set to the base so values stay in Folder's own storage.
 * AnnotatedMailNotificationRecipient does the same for MatchPattern and adds RegexConverter as its
 * TypeConverter for text conversion in the editor.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.Configuration.Localization;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    public class AnnotatedFolder : Folder
    {
        [Description("Optional: Id zur Kennzeichnung von Ordner")]
        public override string Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        [Description("Optional: Beschreibung für Ordner")]
        [DisplayName("Beschreibung")]
        public override string Description
        {
            get { return base.Description; }
            set { base.Description = value; }
        }

        [Description("Bezeichnung für Ordner")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [Description("Pfad von Ordner")]
        [DisplayName("Pfad")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public override string Path
        {
            get { return base.Path; }
            set { base.Path = value; }
        }

        /// <summary>
        /// Fixed, unlocalized text: every instance renders as the same string, unlike the option
        /// classes that read Localization_Settings.
        /// </summary>
        public override string ToString()
        {
            return "Folder";
        }
    }

    public class AnnotatedMailNotificationRecipient : MailNotificationRecipient
    {
        [TypeConverter(typeof(RegexConverter))]
        public override string MatchPattern
        {
            get { return base.MatchPattern; }
            set { base.MatchPattern = value; }
        }
    }
}
