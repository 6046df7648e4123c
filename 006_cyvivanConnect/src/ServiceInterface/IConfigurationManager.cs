/*
 * Declares a holder for the loaded institution, the settings and the shared configuration, along
 * with the mail, SQL, report and script repositories. Load, PostProcess and Save fill and persist
 * these.
 */
using ServiceStack;
using ServiceStack.Configuration;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IConfigurationManager
    {
        Institution Institution { get; set; }
        Settings Settings { get; set; }
        SharedConfiguration Shared { get; set; }
        IMailTemplateRepository MailTemplates { get; set; }
        ISqlTemplateRepository SqlTemplates { get; set; }
        IHtmlReportTemplateRepository ReportTemplates { get; set; }
        IScriptRepository ScriptRepository { get; set; }

        /// <summary>
        /// settings defaults to null, so Load may be called with no argument.
        /// </summary>
        void Load(Settings settings = null);
        void PostProcess();
        /// <summary>
        /// Save takes a Settings value and returns one to the caller.
        /// </summary>
        Settings Save(Settings settings);
    }
}
