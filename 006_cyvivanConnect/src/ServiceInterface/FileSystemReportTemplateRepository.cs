/*
 * Loads mail templates from the .html files of the MailTemplates folder into the base class cache
 * under culture-qualified keys, and serves, lists, overwrites and archives them. The culture comes
 * from each file's parent directory name with underscores turned into hyphens, so Welcome.html in
 * de_DE gets the key de-DE#Welcome. Embedded resources also get a .original copy written next to
 * their absolute path on each load, while disk files keep their real path. Writes call ArchiveFile
 * first, so a timestamped backup is made before content is replaced or removed.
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
    public class FileSystemReportTemplateRepository : FileSystemRepositoryBase<ReportContainer>, IHtmlReportTemplateRepository
    {
        private const string DEFAULT_CULTURE = "de-DE";
        private const string DEFAULT_MAILREPORT_DIR = "MailTemplates";
        private const string DEFAULT_MAILREPORT_EXT = "html";    

        public FileSystemReportTemplateRepository(cyvivanVirtualPathProvider pathProvider)
            : base(pathProvider, DEFAULT_MAILREPORT_DIR, DEFAULT_MAILREPORT_EXT)
        {
        }

        /// <summary>
        /// Runs lazily as an iterator, so files are read only as the base class enumerates the
        /// result. An exception from ReadAllText ends the enumeration, but a failure to save the
        /// .original copy is only logged and the container is still yielded.
        /// </summary>
        protected override IEnumerable<ReportContainer> ExtractTemplatesFromFiles(IEnumerable<IVirtualFile> files)
        {
            foreach (var file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file.Name);
                string culture = file.Directory.Name.Replace('_', '-');
                string content = file.ReadAllText();

                var container = new ReportContainer()
                {
                    Key = GetKey(name, culture),
                    IsResourceFile = this.IsResourceFile(file),
                    Content = content
                };

                if (container.IsResourceFile)
                {
                    #region SAVE ORIGINAL

                    // The directory name is swapped for its hyphenated form, so the stored Path
                    // points into de-DE rather than de_DE. Replace changes every occurrence of
                    // that name in the path.
                    container.Path = PathHelper.ConvertRelativeUriToAbsolutePath(file.VirtualPath)
                        .Replace(file.Directory.Name, file.Directory.Name.Replace('_', '-'));

                    try
                    {
                        // copy the initial version of the embedded resource
                        string initialReportPath = $"{container.Path}.original"
                            .Replace(file.Directory.Name, file.Directory.Name.Replace('_', '-'));

                        // make directories
                        string dir = Path.GetDirectoryName(initialReportPath);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }

                        // save original report content
                        File.WriteAllText(initialReportPath, content, Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Could not save original template.", ex);
                    }
                    #endregion
                }
                else
                {
                    container.Path = file.RealPath.
                        Replace(file.Directory.Name, file.Directory.Name.Replace('_', '-'));
                }
                yield return container;
            }
        }

        /// <summary>
        /// Strips an extension a second time, so Welcome.v2.html, already cut to Welcome.v2 by the
        /// caller, is keyed as culture#Welcome.
        /// </summary>
        private static string GetKey(string name, string culture = DEFAULT_CULTURE)
        {
            return $"{culture}#{Path.GetFileNameWithoutExtension(name)}";
        }

        /// <summary>
        /// Throws KeyNotFoundException instead of returning null when no template exists for this
        /// culture and name.
        /// </summary>
        public string GetHtmlContent(string templateName, string culture = DEFAULT_CULTURE)
        {
            string key = GetKey(templateName, culture);
            if (!this.TemplateCache.TryGetValue(key, out ReportContainer template))
            { throw new KeyNotFoundException($"Mail template with key '{key}' not found"); }

            return template.Content;
        }
        /// <summary>
        /// Expects the full cache key, such as de-DE#Welcome, not a bare name. The file is copied
        /// to the MailReports backup folder and then deleted, and nothing happens on disk if the
        /// file is already gone.
        /// </summary>
        public void DeleteReport(string name)
        {
            if (!this.TemplateCache.TryGetValue(name, out ReportContainer template))
            { throw new KeyNotFoundException($"Mail template with key '{name}' not found"); }

            this.ArchiveFile(template.Path, "MailReports", true);
        }

        public List<MailReport> GetAllReports()
        {
            List<MailReport> reports = new List<MailReport>();
            // Keys that do not split into exactly two parts at # are skipped.
            foreach (var report in this.TemplateCache.All())
            {
                string[] con = report.Key.Split('#');
                if (con.Length == 2)
                {
                    reports.Add(new MailReport()
                    {
                        Name = con[1],
                        Culture = con[0],
                        Content = report.Content
                    });
                }
            }
            return reports;
        }
        /// <summary>
        /// Both arguments must be non-empty. The cache lookup uses name exactly as passed, and the
        /// current file is archived before it is overwritten in UTF-8.
        /// </summary>
        public void SetHtmlContent(string name, string content)
        {
            name.ThrowIfNullOrEmpty();
            content.ThrowIfNullOrEmpty();

            string key = GetKey(name, DEFAULT_CULTURE);

            if (!this.TemplateCache.TryGetValue(name, out ReportContainer template))
                throw new KeyNotFoundException($"Html template with name '{name}' not found");

            // backup old file with date attached
            ArchiveFile(template.Path, DEFAULT_MAILREPORT_DIR);
            File.WriteAllText(template.Path, content, Encoding.UTF8);
            log.InfoFormat("Saved new mail report {0} to {1}", name, template.Path);
        }
    }
}
