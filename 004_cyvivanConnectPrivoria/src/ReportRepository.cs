/*
 * Manages report templates kept as files for the configured target system.
 * ExtractTemplatesFromFiles selects files by database type and target type in their path, or by
 * the template folder. It loads each file into a container with an id of the form culture--name
 * and a deserialized report, copies resource files, and yields the results lazily. Saving,
 * deleting and exporting look a container up by id and work on its file path, archiving the
 * previous file first. Import and file deletion build their target path with ResolveFileInside,
 * which throws for paths that leave the base folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.IO;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public class ReportRepository : ReportRepositoryBase
    {
        public ReportRepository(IConfigurationManager configurationManager, cyvivanVirtualPathProvider pathProvider, DbContextFactory dbContextFactory) : base(configurationManager,
            pathProvider, dbContextFactory)
        {
        }

        protected override IEnumerable<ReportTemplateContainer> ExtractTemplatesFromFiles(IEnumerable<IVirtualFile> files)
        {
            var options = _configurationManager.Settings.TargetSystemOptions;
            // && binds tighter than ||. A file qualifies if its lower-cased path contains both the
            // normalized database type and the target type, or if it sits in the template folder
            // or a direct subfolder of it.
            foreach (var file in files.Where(x =>
                x.RealPath.ToLower().Contains(options.DbType.NormalizeOracle().ToString().ToLower()) &&
                x.RealPath.ToLower().Contains(options.TargetType.ToString().ToLower()) || 
                    (x.Directory.Name.EqualsIgnoreCase(TemplateFolder.TemplateDir) || x.Directory.ParentDirectory?.Name.EqualsIgnoreCase(TemplateFolder.TemplateDir) == true)).ToArray())
            {
                // No culture is forced, so it is read from the file's directory.
                var template = LoadReportDataFromFile(file, null);
                if (template.IsResourceFile)
                {
                    // The resource file is copied as UTF-8. A same-named raw template file beside
                    // it is copied as Unicode, and its path gets a ".original" suffix.
                    template.Path = CopyResourceFile(file, template.Culture, System.Text.Encoding.UTF8);

                    // The file name comes from the raw template's Path. If no such file exists,
                    // that Path is kept unchanged.
                    var nestedFile = file.Directory.GetFile(Path.GetFileName(template.RawTemplate.Path));
                    if (nestedFile.Exists())
                        template.RawTemplate.Path = $"{CopyResourceFile(nestedFile, template.Culture, System.Text.Encoding.Unicode)}.original";
                }
                else
                {
                    // Non-resource templates are used in place, without copying.
                    template.Path = file.RealPath;
                }

                // Work happens only as the caller enumerates; the filtered file list is fixed
                // beforehand by ToArray.
                yield return template;
            }

        }

        public override void SetReportTemplate(IOrmLiteDbContext dbContext, InternalReport template)
        {
            if (template == null) throw new ArgumentNullException(nameof(template));
            if (template.Culture.IsNullOrEmpty()) throw new ArgumentException("template.Culture");
            if (template.Name.IsNullOrEmpty()) throw new ArgumentException("template.Name");
            if (template.SqlMain.IsNullOrEmpty()) throw new ArgumentException("template.SqlMain");

            // A missing id is derived as culture--name without extension: Name "Invoice.xml" with
            // Culture "de-DE" gives "de-DE--Invoice".
            if (template.Id.IsNullOrEmptyAfterTrim())
                template.Id = GenerateId(template.Name, template.Culture);

            // The template is written to the path of the existing container, so the id must
            // already resolve. The old file is archived before it is overwritten.
            var existing = GetReportTemplateContainer(dbContext, template.Id);
            ArchiveFile(existing.Path, "ReportTemplates");

            // update
            template.SerializeToCdataXmlFile(existing.Path);
            log.InfoFormat("Saved new report template {0} to {1}", template.Name, existing.Path);
        }

        public override void DeleteReportTemplate(IOrmLiteDbContext dbContext, string reportId)
        {
            var container = GetReportTemplateContainer(dbContext, reportId);
            // Deletion goes through ArchiveFile with the extra flag set to true, as in
            // DeleteReportFile.
            ArchiveFile(container.Path, "ReportTemplates", true);
        }

        public override List<string> PrepareExport(IOrmLiteDbContext dbContext, string reportId)
        {
            var template = GetReportTemplateContainer(dbContext, reportId);

            // For resource files the second path carries the ".original" suffix set during
            // extraction.
            return new List<string>{template.Path,template.RawTemplate.Path};

        }

        public override void ImportReportFile(IOrmLiteDbContext dbContext, string reportId, string fileName,
            string base64Content, string culture = DEFAULT_CULTURE)
        {
            // An empty culture string also falls back to DEFAULT_CULTURE, not only an omitted
            // argument.
            culture = culture.WithDefault(DEFAULT_CULTURE);
            // Invalid base64 throws FormatException here, before any file is touched.
            var content = Convert.FromBase64String(base64Content);
            // A fileName containing ".." that climbs out of ReportTemplates throws instead of
            // resolving.
            var reportDir = ResolveFileInside("ReportTemplates", Path.Combine(culture, fileName));
            if (reportDir.Exists)
                ArchiveFile(reportDir.FullName, "ReportTemplates");

            // Creates the file or overwrites it; the culture directory must already exist.
            File.WriteAllBytes(reportDir.FullName, content);
        }

        public override void DeleteReportFile(IOrmLiteDbContext dbContext, string fileName)
        {
            // Only the Templates folder of the default culture is searched.
            var reportDir = ResolveFileInside(Path.Combine("ReportTemplates", DEFAULT_CULTURE, "Templates"), fileName);
            if (reportDir.Exists)
            {
                ArchiveFile(reportDir.FullName, "ReportTemplates", true);
                return;
            }

            throw new FileNotFoundException("Report file not found!", reportDir.FullName);
        }

        private static FileInfo ResolveFileInside(string baseDir, string relativePath)
        {
            // The trailing separator keeps the prefix test exact. With root "C:\R\" the path
            // "C:\R2\x" fails the test, whereas the bare prefix "C:\R" would match it. A relative
            // baseDir resolves against the current working directory.
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
            // The comparison ignores case.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid report file path.", nameof(relativePath));
            return new FileInfo(fullPath);
        }

        private static string GenerateId(string name, string culture = DEFAULT_CULTURE)
        {
            return $"{culture}--{Path.GetFileNameWithoutExtension(name)}";
        }

        private ReportTemplateContainer LoadReportDataFromFile(IVirtualFile file, string useCulture = null)
        {
            var fileName = Path.GetFileNameWithoutExtension(file.Name);
            // An explicit culture wins over the one derived from the directory.
            var culture = useCulture ?? file.Directory.GetCultureFromPath();
            
            var id = GenerateId(fileName, culture);
            var rawContent = file.ReadAllText();
            
            return new ReportTemplateContainer
            {
                Id = id,
                Key = id,
                FileName = fileName,
                Culture = culture,
                IsResourceFile = IsResourceFile(file),
                RawContent = rawContent,
                RawTemplate = ParseReportTemplate(id, fileName, culture, rawContent)
            };
        }

        private static InternalReport ParseReportTemplate(string id, string templateName, string culture, string content)
        {
            // Only Id, Culture and an empty Name are overridden; all other fields come from the
            // file content.
            var template = content.DeserializeObject<InternalReport>(true);
            template.Id = id;
            template.Name = (template.Name.IsNullOrEmpty() ? templateName : template.Name);
            template.Culture = culture;
            // Every template ends up with at least one tag starting with TAG_TOPIC_BASE. Tags
            // ["x"] become ["x", TAG_TOPIC_BASE + "none"], and null Tags become just that one tag.
            if(template.Tags == null)
            {
                template.Tags = new List<string> { $"{ReportConstants.TAG_TOPIC_BASE}none" };
            } else if(!template.Tags.Any(tag => tag.StartsWith(ReportConstants.TAG_TOPIC_BASE)))
            {
                template.Tags.Add($"{ReportConstants.TAG_TOPIC_BASE}none");
            }
            return template;
        }
    }

}
