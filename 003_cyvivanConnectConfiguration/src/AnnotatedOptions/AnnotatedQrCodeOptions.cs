/*
 * Subclasses QrCodeOptions to attach Description and Editor metadata and a localized ToString
 * label to the QR-code document processing settings. These cover watched folders, target, retry
 * and error directories, SEPA mandate recognition patterns and field order. Directory strings use
 * FolderNameEditor, which opens a folder browser in the editor. The three lists start as empty
 * lists, so a new instance holds null there only if null is assigned. These auto-properties keep
 * their own backing fields and bypass the base accessors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.Configuration.Localization;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Verhalten bei QrCode Verarbeitung konfigurieren")]
    public class AnnotatedQrCodeOptions : QrCodeOptions
    {
        [Description("Soll QR-Code-Reader aktiviert werden?")]
        public override bool Enabled { get; set; }

        [Description("Debug-Modus: Fehlermeldungen werden in Log ausgegeben")]
        public override bool Debug { get; set; }


        [Description("Filter für Filesystem-Watcher, z.B. '*.pdf'")]
        public override string FileExtensionFilter { get; set; }


        [Description("Standardverzeichnis für erkannte PDFs, sollte Unterordner von OLE-Ordner sein, z.B. D:\\LISSY\\OLE\\SCANS")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public override string DefaultTargetDir { get; set; }

        [Description("Sollen die PDF-Dateien gruppiert, z.B. nach Typ oder nach Monat+Jahr, gespeichert werden?")]
        public override PathStrategy DefaultPathStrategy { get; set; }

        /// <summary>
        /// May be left unset; per the description, a subfolder of ErrorDir is then used.
        /// </summary>
        [Description("Verzeichnis, in das Dateien für einen zweiten Versuch zwischengespeichert werden sollen. OPTIONAL: Wenn nicht angegeben, wird ein Unterordner im Error-Dir angelegt.")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public override string RetryDir { get; set; }

        [Description("Verzeichnis, in das nicht erkannte Dokumente veschoben werden.")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public override string ErrorDir { get; set; }

        [Description("Zielverzeichnis für SEPA-Mandate (sollte Unterordner von OLE-Verzeichnis sein.)")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public override string SepaMandateDir { get; set; }

        [Description("Sollen die PDF-Dateien der SEPA-Mandate gruppiert, z.B. nach Monat+Jahr, gespeichert werden?")]
        public override PathStrategy SepaMandatePathStrategy { get; set; }

        /// <summary>
        /// Both idents are regular expressions matched against the QR-code text, so characters such
        /// as '.', '+' or '(' carry regex meaning and need escaping to match literally.
        /// </summary>
        [Description("REGEX-Pattern zur Erkennung von Einzelmandaten anhand von Text in QR-Code: z.B. 'SEPA_E#'")]
        public override string SepaMandateOnetimeIdent { get; set; }

        [Description("REGEX-Pattern zur Erkennung von wiederkehrenden Mandaten anhand von Text in QR-Code: z.B. 'SEPA_W#'")]
        public override string SepaMandateRecurrIdent { get; set; }

        [Description("Mandate beim zweiten Eingang überschreiben?")]
        public override bool SepaMandateReplace { get; set; }

        [Description("Mandate beim zweiten Eingang überschreiben?")]
        public override string PrivacyPolicyConsentIdent { get; set; }


        [Description("Liste der zu überwachenden Verzeichnisse")]
        public override List<Folder> WatchDirs { get; set; } = new List<Folder>();

        [Description("Liste der Verzeichnis-Zuordnungen, die direkt über QR-Code angesprochen werden können, z.B. `123456-2-TestQrCode` => OLE_ID=2 => D:\\LISSY\\OLE\\MANDATE")]
        public override List<Folder> OleMappings { get; set; } = new List<Folder>();

        /// <summary>
        /// The editor is named by assembly-qualified type strings instead of typeof, so the
        /// design-time types are resolved only when the editor is requested. Entry order matters,
        /// because it must follow the field order inside the QR code.
        /// </summary>
        [Description("Liste der Felder in QR-Code in korrekter Reihenfolge")]
        [Editor("System.ComponentModel.Design.CollectionEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public override List<SepaMandateFieldMapping> SepaMandateFields { get; set; } = new List<SepaMandateFieldMapping>();

        [Description("REGEX-Pattern zur Erkennung von DSGVO-Dokumenten anhand von Text in QR-Code: z.B. 'DSGVO#")]
        public override string SepaMandateFilenamePrefix { get; set; } = "MAN_";

        public override string ToString()
        {
            return Localization_Settings.QrCodeOptionsLabel;
        }
    }
}
