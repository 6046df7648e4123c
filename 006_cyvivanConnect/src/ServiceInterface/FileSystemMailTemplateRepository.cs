/*
 * Reads mail templates and mail variables from the culture folders under MailTemplates, and writes
 * custom ones back to disk. The base class loads the files into TemplateCache through
 * ExtractTemplatesFromFiles. Each write or delete archives the old file through ArchiveFile, and
 * most of them clear the cache so the next read reloads from disk. Lookups go by the culture#name
 * key. Names given by callers pass through CheckFileName before they are joined to a folder path.
 */
using ServiceStack;
using ServiceStack.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Mail templates (.tmpl: an EmailTemplate as XML, the body in CDATA) and mail variables
    /// (.var: the value as text) in MailTemplates\&lt;culture&gt;; templates are keyed by culture
    /// and name, e.g. "de-DE#booking_confirmation". Files in the program folder override the
    /// embedded ones.
    /// </summary>
    public class FileSystemMailTemplateRepository : FileSystemRepositoryBase<EmailTemplateContainer>, IMailTemplateRepository
    {
        /// <summary>
        /// This is the culture used when a path has no culture folder and when a caller passes a
        /// null or empty culture.
        /// </summary>
        private const string DEFAULT_CULTURE = "de-DE";
        private const string DEFAULT_DIR = "MailTemplates";
        private const string DEFAULT_EXT = "tmpl";
        private const string VARIABLE_EXT = "var";

        /// <summary>
        /// One serializer is shared for both reading and writing EmailTemplate XML.
        /// </summary>
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(EmailTemplate));
        private readonly cyvivanVirtualPathProvider _pathProvider;

        public FileSystemMailTemplateRepository(cyvivanVirtualPathProvider pathProvider)
            : base(pathProvider, DEFAULT_DIR, DEFAULT_EXT)
        {
            _pathProvider = pathProvider;
        }

        /// <summary>
        /// Runs lazily, yielding one container per readable file.
        /// </summary>
        protected override IEnumerable<EmailTemplateContainer> ExtractTemplatesFromFiles(IEnumerable<IVirtualFile> files)
        {
            foreach (var file in files)
            {
                // A file whose path gives no culture is treated as de-DE.
                var culture = file.GetCultureFromPath() ?? DEFAULT_CULTURE;
                var content = file.ReadAllText();
                EmailTemplate template;
                // A file that is not a valid EmailTemplate is logged and skipped, so one bad file
                // does not stop the others from loading.
                try
                {
                    using (var reader = new StringReader(content))
                        template = (EmailTemplate)s_serializer.Deserialize(reader);
                }
                catch (Exception ex)
                {
                    log.Warn($"Mail template '{file.VirtualPath}' could not be read.", ex);
                    continue;
                }

                var container = new EmailTemplateContainer
                {
                    Key = GetKey(file.Name, culture),
                    Culture = culture,
                    IsResourceFile = IsResourceFile(file),
                    RawContent = content,
                    RawTemplate = template
                };
                // The name is normalized to the .tmpl extension, and IsCustom marks files that
                // came from the program folder and not from embedded resources.
                template.Name = NormalizeName(file.Name);
                template.Culture = culture;
                template.IsCustom = !container.IsResourceFile;

                if (container.IsResourceFile)
                {
                    // For an embedded file, the path is mapped into the program folder.
                    // Underscores in the directory name become hyphens, so a resource folder de_DE
                    // maps to de-DE.
                    container.Path = PathHelper.ConvertRelativeUriToAbsolutePath(file.VirtualPath)
                        .Replace(file.Directory.Name, file.Directory.Name.Replace('_', '-'));
                    try
                    {
                        // copy the initial version of the embedded resource
                        Directory.CreateDirectory(Path.GetDirectoryName(container.Path));
                        // Failing to write the .original copy is only logged. The template still
                        // loads.
                        File.WriteAllText(container.Path + ".original", content, Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Could not save original template.", ex);
                    }
                }
                else
                {
                    // A custom file keeps its real path, so later saves and deletes act on that
                    // file.
                    container.Path = file.RealPath;
                }
                yield return container;
            }
        }

        private static string NormalizeName(string templateName)
        {
            // The extension is replaced, so "booking_confirmation.xml" becomes
            // "booking_confirmation.tmpl".
            return Path.GetFileNameWithoutExtension(templateName) + "." + DEFAULT_EXT;
        }

        private static string GetKey(string templateName, string culture)
        {
            // For example, ("booking_confirmation.tmpl", null) gives "de-DE#booking_confirmation".
            // The extension is dropped, so "x.tmpl" and "x" share a key.
            return $"{culture.WithDefault(DEFAULT_CULTURE)}#{Path.GetFileNameWithoutExtension(templateName)}";
        }

        private string CultureDir(string culture)
        {
            // A null or empty culture resolves to the de-DE folder.
            return Path.Combine(PathHelper.ConvertRelativeUriToAbsolutePath(TemplateFolder.TemplateDir), culture.WithDefault(DEFAULT_CULTURE));
        }

        /// <summary>
        /// A file name without folders, so a caller cannot write outside the culture folder.
        /// </summary>
        private static string CheckFileName(string fileName)
        {
            fileName.ThrowIfNullOrEmpty(nameof(fileName));
            // Path.GetFileName strips folders, so "../x.tmpl" gives "x.tmpl", which differs from
            // the input and is rejected.
            if (Path.GetFileName(fileName) != fileName || fileName == ".." || fileName == ".")
                throw new ArgumentException($"Invalid mail file name '{fileName}'.", nameof(fileName));
            return fileName;
        }

        private void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The existing file is archived before it is overwritten.
            ArchiveFile(path, DEFAULT_DIR);
            File.WriteAllText(path, content, Encoding.UTF8);
            // The cache is cleared so the next lookup reloads the templates, including the file
            // just written.
            TemplateCache.Clear();
        }

        public List<EmailTemplate> GetAllTemplates(string culture)
        {
            // A null or empty culture returns the templates of every culture.
            return TemplateCache.All()
                .Where(x => string.IsNullOrEmpty(culture) || x.Culture.EqualsIgnoreCase(culture))
                .Select(x => x.RawTemplate)
                .OrderBy(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// The template of the culture, else the one of the default culture (de-DE).
        /// </summary>
        public EmailTemplate GetTemplate(string templateName, string culture = DEFAULT_CULTURE)
        {
            // A template missing in both cultures throws instead of returning null.
            return GetRawTemplate(templateName, culture)
                   ?? GetRawTemplate(templateName, DEFAULT_CULTURE)
                   ?? throw new KeyNotFoundException($"Mail template '{templateName}' ({culture}) not found.");
        }

        /// <summary>
        /// The template of exactly this culture, or null.
        /// </summary>
        public EmailTemplate GetRawTemplate(string templateName, string culture = DEFAULT_CULTURE)
        {
            return TemplateCache.TryGetValue(GetKey(templateName, culture), out var container) ? container.RawTemplate : null;
        }

        public string GetRawContent(string templateName, string culture = DEFAULT_CULTURE)
        {
            return TemplateCache.TryGetValue(GetKey(templateName, culture), out var container) ? container.RawContent : null;
        }

        public void SetMailTemplate(EmailTemplate template, DbChangeAction dbChangeAction = DbChangeAction.update)
        {
            template.ThrowIfNull(nameof(template));
            template.Name.ThrowIfNullOrEmpty(nameof(template.Name));
            var culture = template.Culture.WithDefault(DEFAULT_CULTURE);
            // The container may stay null. A save then writes a new file, and a delete throws.
            TemplateCache.TryGetValue(GetKey(template.Name, culture), out var container);

            if (dbChangeAction == DbChangeAction.delete)
            {
                // A delete needs an existing file at the container's path. The file is archived
                // with the third ArchiveFile argument set to true, and the cache is cleared.
                if (container == null || !File.Exists(container.Path))
                    throw new KeyNotFoundException($"Custom mail template '{template.Name}' ({culture}) not found.");
                ArchiveFile(container.Path, DEFAULT_DIR, true);
                TemplateCache.Clear();
                return;
            }

            // An existing template is saved back to its known path. A new one goes to the culture
            // folder under its normalized .tmpl name.
            var path = container?.Path ?? Path.Combine(CultureDir(culture), CheckFileName(NormalizeName(template.Name)));
            using (var writer = new StringWriter())
            {
                s_serializer.Serialize(writer, template);
                Write(path, writer.ToString());
            }
            log.InfoFormat("Saved mail template {0} to {1}", template.Name, path);
        }

        /// <summary>
        /// Deletes the custom files of the template in every culture; the embedded template, if
        /// any, applies again.
        /// </summary>
        public void DeleteMailTemplate(string templateName)
        {
            // Matches the name in every culture through the "#name" suffix of the key, but only
            // containers whose file exists on disk.
            var custom = TemplateCache.All()
                .Where(x => x.Key.EndsWith("#" + Path.GetFileNameWithoutExtension(templateName), StringComparison.OrdinalIgnoreCase) && File.Exists(x.Path))
                .ToList();
            if (custom.Count == 0)
                throw new KeyNotFoundException($"Custom mail template '{templateName}' not found.");

            // Every match is archived before the cache is cleared once.
            custom.ForEach(x => ArchiveFile(x.Path, DEFAULT_DIR, true));
            TemplateCache.Clear();
        }

        /// <summary>
        /// Stores an uploaded file (Base64) in the culture folder, e.g. an image or a PDF that a
        /// template attaches.
        /// </summary>
        public void PutFile(string fileName, string content, string culture = DEFAULT_CULTURE)
        {
            // The file is archived and then replaced with the decoded bytes.
            var path = Path.Combine(CultureDir(culture), CheckFileName(fileName));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ArchiveFile(path, DEFAULT_DIR);
            File.WriteAllBytes(path, Convert.FromBase64String(content));
            TemplateCache.Clear();
        }

        public List<string> GetAllMailFiles()
        {
            // Lists the files of all culture folders as "culture/name", for example
            // "de-DE/logo.png". Names that occur more than once are reduced to one entry, and
            // ORIG_EXT copies are left out.
            return _pathProvider.GetDirectories(TemplateFolder.TemplateDir)
                .SelectMany(dir => dir.GetAllMatchingFiles("*"))
                .Where(x => !x.Name.EndsWith(ReportRepositoryBase.ORIG_EXT, StringComparison.OrdinalIgnoreCase))
                .Select(x => $"{x.GetCultureFromPath() ?? DEFAULT_CULTURE}/{x.Name}")
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x)
                .ToList();
        }

        public void DeleteMailFile(string fileName)
        {
            // Only files in the de-DE folder can be deleted here.
            var path = Path.Combine(CultureDir(DEFAULT_CULTURE), CheckFileName(fileName));
            if (!File.Exists(path))
                throw new FileNotFoundException("Mail file not found!", fileName);
            ArchiveFile(path, DEFAULT_DIR, true);
            TemplateCache.Clear();
        }

        /// <summary>
        /// The template file first, then the files its attachments name. An embedded template is
        /// written to the temp folder for the export.
        /// </summary>
        public List<string> Export(string templateName)
        {
            if (!TemplateCache.TryGetValue(GetKey(templateName, DEFAULT_CULTURE), out var container))
                throw new KeyNotFoundException($"Mail template '{templateName}' not found.");

            // The template file comes first in the list, which the replacement of paths[0] below
            // relies on.
            var paths = container.getPaths();
            if (!File.Exists(container.Path))
            {
                // The cached raw content is written to the temp folder under the template's file
                // name, so the export has a real file to return.
                var exportPath = Path.Combine(Path.GetTempPath(), "cyvivan.Connect.MailExport", Path.GetFileName(container.Path));
                Directory.CreateDirectory(Path.GetDirectoryName(exportPath));
                File.WriteAllText(exportPath, container.RawContent, Encoding.UTF8);
                paths[0] = exportPath;
            }
            return paths;
        }

        /// <summary>
        /// The variables of the culture; a custom file overrides an embedded one of the same name.
        /// </summary>
        public List<MailVariable> GetAllVariables(string culture = DEFAULT_CULTURE)
        {
            culture = culture.WithDefault(DEFAULT_CULTURE);
            var result = new Dictionary<string, MailVariable>(StringComparer.OrdinalIgnoreCase);
            // Embedded files are listed before custom ones, so a custom variable of the same name
            // overwrites the embedded one in the dictionary.
            foreach (var file in _pathProvider.GetDirectories(TemplateFolder.TemplateDir)
                         .SelectMany(dir => dir.GetAllMatchingFiles("*." + VARIABLE_EXT))
                         .Where(x => culture.EqualsIgnoreCase(x.GetCultureFromPath() ?? DEFAULT_CULTURE))
                         .OrderBy(x => IsResourceFile(x) ? 0 : 1))
            {
                var name = Path.GetFileNameWithoutExtension(file.Name);
                result[name] = new MailVariable { Name = name, Culture = culture, Value = file.ReadAllText() };
            }
            return result.Values.OrderBy(x => x.Name).ToList();
        }

        public void SetMailVariable(MailVariable variable, DbChangeAction dbChangeAction = DbChangeAction.update)
        {
            variable.ThrowIfNull(nameof(variable));
            // The path is built from the variable's own culture, with null or empty giving de-DE.
            var path = Path.Combine(CultureDir(variable.Culture), CheckFileName(variable.Name + "." + VARIABLE_EXT));
            if (dbChangeAction == DbChangeAction.delete)
            {
                if (!File.Exists(path))
                    throw new KeyNotFoundException($"Custom mail variable '{variable.Name}' not found.");
                ArchiveFile(path, DEFAULT_DIR, true);
                return;
            }
            // A null value is written as an empty file. Unlike the template methods, this does not
            // clear TemplateCache through an extra call.
            Write(path, variable.Value ?? string.Empty);
        }

        public void DeleteMailVariable(string variableName)
        {
            var root = PathHelper.ConvertRelativeUriToAbsolutePath(TemplateFolder.TemplateDir);
            // Searches every folder below the template root, so the variable is archived in every
            // culture that has it.
            var files = Directory.Exists(root)
                ? Directory.GetFiles(root, CheckFileName(variableName + "." + VARIABLE_EXT), SearchOption.AllDirectories)
                : new string[0];
            if (files.Length == 0)
                throw new KeyNotFoundException($"Custom mail variable '{variableName}' not found.");
            foreach (var file in files)
                ArchiveFile(file, DEFAULT_DIR, true);
        }
    }
}
