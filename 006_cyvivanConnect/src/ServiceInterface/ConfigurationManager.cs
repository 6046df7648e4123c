/*
 * Holds the settings, mail, SQL, report-template and script repositories together with the current
 * Settings, a SharedConfiguration and an Institution. Load takes given settings or reads them from
 * the settings repository. PostProcess lets an optional compiled script named "04-SettingsPost"
 * adjust Settings, and Save persists through the repository and then reruns PostProcess. Load
 * itself never calls PostProcess.
 */
using System;
using System.Resources;
using cyvivan.Connect.ServiceModel;
using static cyvivan.Connect.ServiceInterface.ScriptHelper;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Text;

namespace cyvivan.Connect.ServiceInterface
{
    public class ConfigurationManager : IConfigurationManager
    {
        protected static ILog s_log = LogManager.GetLogger(typeof(ConfigurationManager));

        public IMailTemplateRepository MailTemplates { get; set; }
        public ISqlTemplateRepository SqlTemplates { get; set; }
        public ISettingsRepository SettingsRepository { get; set; }
        public IHtmlReportTemplateRepository ReportTemplates { get; set; }
        public IScriptRepository ScriptRepository { get; set; }
        public Settings Settings { get; set; }
        public SharedConfiguration Shared { get; set; }
        public Institution Institution { get; set; }

        public ConfigurationManager(ISettingsRepository settingsRepository, IMailTemplateRepository mailTemplateRepository, ISqlTemplateRepository sqlTemplateRepository, IHtmlReportTemplateRepository reportTemplatesRepository, IScriptRepository scriptRepo)
        {
            SettingsRepository = settingsRepository;
            MailTemplates = mailTemplateRepository;
            SqlTemplates = sqlTemplateRepository;
            ReportTemplates = reportTemplatesRepository;
            ScriptRepository = scriptRepo;
            Shared = new SharedConfiguration();
        }

        public void Load(Settings settings = null)
        {
            // Passed-in settings are used as they are, and the repository is not read.
            if (settings != null)
            {
                Settings = settings;
                return;
            }
            Settings = SettingsRepository.Load();
        }

        /// <summary>
        /// Does nothing while Settings is null. Any failure in finding, compiling or running the
        /// script is logged as a warning and swallowed, so Settings may be left partly adjusted.
        /// Institution is passed as it stands and may be null, since nothing here assigns it.
        /// </summary>
        public void PostProcess()
        {
            if (Settings != null)
            {
                try
                {
                    var compiledScript = this.GetCompiledScript<ICustomSettingsPostProcessor>("04-SettingsPost");
                    if (compiledScript != null)
                    {
                        compiledScript.PostProcessSettings(Settings, Institution);
                        s_log.Info("Custom C#-script '04-SettingsPost' applied to settings.");
                    }
                }
                catch (Exception e)
                {
                    s_log.Warn("Could not apply dynamic settings post processor", e);
                }
            }
        }

        /// <summary>
        /// Settings takes the instance returned by the repository, and post-processing runs on that
        /// instance. The method returns the argument passed in, not the stored one.
        /// </summary>
        public Settings Save(Settings settings)
        {
            Settings = SettingsRepository.Save(settings);
            PostProcess();
            return settings;
        }
    }
}
