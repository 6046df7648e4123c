/*
 * Settings for QR-code driven scanning: enable flags, watched and target folders, error and retry
 * folders, folder mappings, and SEPA mandate and privacy consent handling. Every property is
 * virtual.
 */
using System.Collections.Generic;
namespace cyvivan.Connect.ServiceModel
{
    public class QrCodeOptions
    {
        /// <summary>
        /// Like the other non-SEPA settings, it has no initializer, so it stays false or null
        /// unless configured.
        /// </summary>
        public virtual bool Enabled { get; set; }
        public virtual bool Debug { get; set; }
        public virtual string FileExtensionFilter { get; set; }
        public virtual string DefaultTargetDir { get; set; }
        public virtual PathStrategy DefaultPathStrategy { get; set; }
        public virtual List<Folder> WatchDirs { get; set; }
        public virtual string ErrorDir { get; set; }
        public virtual string RetryDir { get; set; }
        public virtual List<Folder> OleMappings { get; set; }

        // SEPA related fields
        public virtual string SepaMandateDir { get; set; }

        public virtual PathStrategy SepaMandatePathStrategy { get; set; }

        public virtual bool SepaMandateReplace { get; set; }

        /// <summary>
        /// One of three SEPA strings with a built-in default. Configuration can override it.
        /// </summary>
        public virtual string SepaMandateOnetimeIdent { get; set; } = "#SEPA_E";

        public virtual string SepaMandateRecurrIdent { get; set; } = "#SEPA_W";

        public virtual string SepaMandateFilenamePrefix { get; set; } = "MAN_";

        /// <summary>
        /// A list of name and description pairs for SEPA mandate fields. Null unless configured.
        /// </summary>
        public virtual List<SepaMandateFieldMapping> SepaMandateFields { get; set; }

        // EWY Privacy related fields
        public virtual string PrivacyPolicyConsentIdent { get; set; }
    }

    /// <summary>
    /// Pairs a field name with a description. ToString gives "Name: Description".
    /// </summary>
    public class SepaMandateFieldMapping
    {
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public override string ToString() { return Name + ": " + Description; }
    }

    /// <summary>
    /// A named folder entry used by WatchDirs and OleMappings. ToString shows "Name: Path", for
    /// example "Inbox: /scan/in".
    /// </summary>
    public class Folder
    {
        public virtual string Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Path { get; set; }
        public virtual string Description { get; set; }
        public override string ToString() { return Name + ": " + Path; }
    }
}
