/*
 * Base for report template repositories over the .rtmpl files of the ReportTemplates folder,
 * combining the shared file cache with configuration and database access passed in by the caller.
 * Subclasses build ReportTemplateContainer entries and implement the database-backed operations
 * declared abstract, while this class answers listing and lookup requests from the cached
 * RawTemplate objects. Before a template is handed out, FixLstPath checks that the file it points
 * to exists and, if not, rewrites its Path to a copy found in fallback folders. CopyResourceFile
 * gives subclasses an absolute path for an embedded resource and saves its .original copy.
 */
using ServiceStack;
using ServiceStack.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract class ReportRepositoryBase : FileSystemRepositoryBase<ReportRepositoryBase.ReportTemplateContainer>, IReportRepository
    {
        #region FIELDS

        public const string VARIABLE_PREFIX = "VAR_";

        public const string DEFAULT_CULTURE = "de-DE";
        public const string ORIG_EXT = ".original";

        public const string REPORT_TEMPLATE_DIR = "ReportTemplates";
        public const string REPORT_TEMPLATE_EXTENSION = "rtmpl";

        protected readonly IConfigurationManager _configurationManager;
        protected readonly DbContextFactory _dbContextFactory;
        #endregion FIELDS

        #region ABSTRACT METHODS

        public abstract void SetReportTemplate(IOrmLiteDbContext dbContext, InternalReport template);

        public abstract void DeleteReportTemplate(IOrmLiteDbContext dbContext, string reportId);

        public abstract List<string> PrepareExport(IOrmLiteDbContext dbContext, string reportId);

        public abstract void ImportReportFile(IOrmLiteDbContext dbContext, string reportId, string fileName, string base64Content, string culture = DEFAULT_CULTURE);

        public abstract void DeleteReportFile(IOrmLiteDbContext dbContext, string fileName);

        #endregion ABSTRACT METHODS

        #region CONSTRUCTORS

        public ReportRepositoryBase(IConfigurationManager configurationManager, cyvivanVirtualPathProvider pathProvider, DbContextFactory dbContextFactory, TimeSpan? cacheExpiry = null)
            : base(pathProvider, REPORT_TEMPLATE_DIR, REPORT_TEMPLATE_EXTENSION, cacheExpiry)
        {
            _configurationManager = configurationManager;
            _dbContextFactory = dbContextFactory;
        }

        #endregion CONSTRUCTORS

        #region INTERFACE METHODS

        /// <summary>
        /// Filters by the raw template's culture, ignoring case, then drops entries whose file
        /// cannot be located, so the list may be shorter than the cache. FixLstPath may also
        /// rewrite a template's Path as a side effect. Admin sees every remaining template, and
        /// other roles see only those that list them in Roles. ToList runs the whole chain at call
        /// time.
        /// </summary>
        public IEnumerable<InternalReport> All(IOrmLiteDbContext dbContext, UserAccountRole role, string culture = DEFAULT_CULTURE)
        {
            return this.TemplateCache
                .All()
                .Where(x => x.RawTemplate != null && x.RawTemplate.Culture.EqualsIgnoreCase(culture))
                .Where(x =>
                {
                    try
                    {
                        this.FixLstPath(x, true);
                        return true;
                    }
                    catch (NotFoundException ex)
                    {
                        log.Warn("Could not find lst file: " + ex.Message, ex);
                        return false;
                    }
                })
                .Select(x => x.RawTemplate)
                .Where(x => role.Equals(UserAccountRole.Admin) || x.Roles.Contains(role))
                .ToList();
        }

        /// <summary>
        /// Unlike All, a missing file throws NotFoundException here, and the None role is let
        /// through like Admin. Any other role not listed in Roles gets null instead of an error.
        /// </summary>
        public InternalReport GetTemplateById(IOrmLiteDbContext dbContext, UserAccountRole role, string reportId)
        {
            var reportContainer = this.GetReportTemplateContainer(dbContext, reportId);
            this.FixLstPath(reportContainer, true);

            if (reportContainer.RawTemplate.Roles.Contains(role)
                || role.Equals(UserAccountRole.Admin)
                || role.Equals(UserAccountRole.None))
            {
                return reportContainer.RawTemplate;
            }

            return null;
        }
        #endregion INTERFACE METHODS

        #region HELPER METHODS

        protected ReportTemplateContainer GetReportTemplateContainer(IOrmLiteDbContext dbContext, string reportId)
        {
            // Tries the cache key first, then the first cached template whose RawTemplate.Name
            // matches ignoring case, so a report can be requested by id or by name.
            if (!this.TemplateCache.TryGetValue(reportId, out ReportTemplateContainer reportContainer)
                && !this.TemplateCache.All().TryGetFirstOrDefault(x => reportId.EqualsIgnoreCase(x.RawTemplate?.Name), out reportContainer))
            {
                throw new NotFoundException($"Report '{reportId}' could not be found.");
            }

            return reportContainer;
        }

        /// <summary>
        /// Only disk templates whose Path does not exist are probed; resource templates and
        /// existing files are left alone. Candidate folders start with the directories of the raw
        /// and evaluated templates. Then come paths under ReportTemplates built from culture,
        /// upper-cased target type and upper-cased database type (the latter normalized through
        /// NormalizeOracle), narrowing step by step down to Templates. On a hit, the template's
        /// Path is overwritten. On a miss, throwError chooses between NotFoundException and a
        /// logged warning.
        /// </summary>
        protected void FixLstPath(ReportTemplateContainer reportContainer, bool throwError)
        {
            var template = reportContainer.RawTemplate;
            if (!reportContainer.IsResourceFile && !File.Exists(template.Path))
            {
                log.Debug($"LST-File not found at specified location '{template.Path}'. Search for file in common report folders...");
                var probePaths = new List<string>();

                if (!String.IsNullOrWhiteSpace(reportContainer.RawTemplate?.Path))
                    probePaths.Add(Path.GetDirectoryName(reportContainer.RawTemplate.Path));

                if (!String.IsNullOrWhiteSpace(reportContainer.EvaluatedTemplate?.Path))
                    probePaths.Add(Path.GetDirectoryName(reportContainer.EvaluatedTemplate.Path));

                var targetType = this._configurationManager.Settings.TargetSystemOptions.TargetType.ToString().ToUpper();
                var dbType = this._configurationManager.Settings.TargetSystemOptions.DbType.NormalizeOracle().ToString().ToUpper();

                probePaths.Add(Path.Combine($"{REPORT_TEMPLATE_DIR}\\{reportContainer.Culture}\\{targetType}\\{dbType}"));
                probePaths.Add(Path.Combine($"{REPORT_TEMPLATE_DIR}\\{reportContainer.Culture}\\{targetType}"));
                probePaths.Add(Path.Combine($"{REPORT_TEMPLATE_DIR}\\{reportContainer.Culture}"));
                probePaths.Add(Path.Combine($"{REPORT_TEMPLATE_DIR}\\Templates\\{reportContainer.Culture}"));
                probePaths.Add(Path.Combine($"{REPORT_TEMPLATE_DIR}\\Templates"));
                probePaths.Add("Templates");

                if (PathHelper.ProbePaths(Path.GetFileName(template.Path), out string resolvedPath, probePaths.ToArray()))
                {
                    log.Warn($"LST could not be found at specified path '{template.Path}'. Using '{resolvedPath}' instead.");
                    template.Path = resolvedPath;
                }
                else
                {
                    var error = $"Could not find report template at: '{template.Path}' ";
                    if (throwError)
                        throw new NotFoundException(error);
                    else
                        log.Warn(error);
                }
            }
        }

        /// <summary>
        /// A blank culture falls back to de-DE. The hyphenated culture replaces every underscore
        /// form of it in the absolute path, so .../de_DE/x.rtmpl becomes .../de-DE/x.rtmpl, and the
        /// resource text is saved next to it with the .original extension in the given encoding. A
        /// failed save is only logged, and the converted path is returned either way.
        /// </summary>
        protected static string CopyResourceFile(IVirtualFile file, string culture, Encoding encoding)
        {
            if (string.IsNullOrWhiteSpace(culture))
                culture = DEFAULT_CULTURE;

            string cultureReplacement = culture.Replace("-", "_");
            string resultPath = PathHelper.ConvertRelativeUriToAbsolutePath(file.VirtualPath)
                .Replace(cultureReplacement, culture);

            try
            {
                // copy the initial version of the embedded resource
                string initialReportPath = $"{resultPath}{ORIG_EXT}";

                // make directories
                string dir = Path.GetDirectoryName(initialReportPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // save original file content
                File.WriteAllText(initialReportPath, file.ReadAllText(), encoding);
            }
            catch (Exception ex)
            {
                log.Warn("Could not save original template.", ex);
            }

            return resultPath;
        }

        #endregion HELPER METHODS

        /// <summary>
        /// Holds one report template twice: as raw file text with its parsed InternalReport, and as
        /// evaluated text with its template. FixLstPath probes the directories of both paths first.
        /// </summary>
        public class ReportTemplateContainer : TemplateContainerBase
        {
            #region PROPERTIES

            public string Id { get; set; }
            public string FileName { get; set; }
            public string Culture { get; set; }
            public string RawContent { get; set; }
            public InternalReport RawTemplate { get; set; }
            public string EvaluatedContent { get; set; }
            public InternalReport EvaluatedTemplate { get; set; }

            #endregion PROPERTIES
        }
    }
}
