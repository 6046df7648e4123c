/*
 * Supplies the shared machinery for template repositories: a watched folder of files with one
 * extension, a cache filled by the subclass's ExtractTemplatesFromFiles, and archiving of files
 * before they change. The constructor hands LoadAll and OnTemplatesLoaded to the cache. LoadAll
 * reads the folder's files and places resource files ahead of disk files. When files in the folder
 * change, the cache is cleared and subclasses are notified through FilesChanged.
 */
using ServiceStack;
using ServiceStack.IO;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract class FileSystemRepositoryBase<TContainer> where TContainer : TemplateContainerBase
    {
        #region FIELDS

        protected static readonly ILog log = LogManager.GetLogger(typeof(FileSystemRepositoryBase<TContainer>));

        #endregion FIELDS

        #region EVENTS

        protected event EventHandler FilesChanged;

        #endregion EVENTS

        #region PROPERTIES

        protected WatchedTemplateFolder TemplateFolder { get; private set; }

        protected TemplateCache<TContainer> TemplateCache { get; private set; }

        #endregion PROPERTIES

        #region CONSTRUCTORS

        public FileSystemRepositoryBase(cyvivanVirtualPathProvider virtualPathProvider, string templateDir, string extension, TimeSpan? cacheExpiry = null)
        {
            if (string.IsNullOrWhiteSpace(templateDir))
                throw new ArgumentException("TemplateDir must not be null.", nameof(templateDir));

            if (string.IsNullOrWhiteSpace(extension))
                throw new ArgumentException("Extension must not be null.", nameof(extension));

            this.TemplateFolder = new WatchedTemplateFolder(virtualPathProvider, templateDir, extension);
            // The watcher is wired up outside test runs only, so under test it never clears the
            // cache.
            if (!ProcessHelper.IsTesting())
                this.TemplateFolder.FilesChanged += TemplateFolder_FilesChanged;

            this.TemplateCache = new TemplateCache<TContainer>(LoadAll, OnTemplatesLoaded, cacheExpiry);
        }

        #endregion CONSTRUCTORS

        #region EVENT HANDLER

        private void TemplateFolder_FilesChanged(object sender, EventArgs e)
        {
            this.TemplateCache.Clear();
            // Raised after Clear, passing on the watcher's sender and arguments unchanged.
            this.FilesChanged?.Invoke(sender, e);
        }

        #endregion EVENT HANDLER

        public void LoadTemplates()
        {
            this.TemplateCache.Reload();
        }

        protected abstract IEnumerable<TContainer> ExtractTemplatesFromFiles(IEnumerable<IVirtualFile> files);

        private IEnumerable<TContainer> LoadAll()
        {
            var files = this.TemplateFolder.LoadFiles();
            var combinedTemplates = ExtractTemplatesFromFiles(files);
            return combinedTemplates.OrderBy(x => x.IsResourceFile ? 0 : 1); // resource files first -> custom files take precedence
        }

        protected virtual void OnTemplatesLoaded(IEnumerable<TContainer> loadedTemplates)
        {
            // hook for inheritors
        }

        /// <summary>
        /// Does nothing when the file is missing. Otherwise it copies the file into the backup
        /// directory under a name prefixed with the local time as yyMMdd_HHmmss_, replacing a
        /// backup made in the same second. The original is deleted only when withDeletion is true.
        /// </summary>
        protected void ArchiveFile(string path, string backupSubDir, bool withDeletion = false)
        {
            FileInfo oldFileInfo = new FileInfo(path);
            if (oldFileInfo.Exists)
            {
                // try to create backup directory and copy old file
                DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(PathHelper.CyvivanConnect_BackupDir, backupSubDir));
                if (!dirInfo.Exists)
                    dirInfo.Create();
                oldFileInfo.CopyTo(Path.Combine(dirInfo.FullName, $"{DateTime.Now.ToString("yyMMdd_HHmmss_")}{oldFileInfo.Name}"), true);

                // delete old file
                if (withDeletion)
                    oldFileInfo.Delete();
            }
        }

        protected bool IsResourceFile(IVirtualFile file)
        {
            // Decides by whether the runtime type name of the virtual file contains Resource; a
            // null file counts as not a resource.
            return file?.GetType().Name.Contains("Resource") ?? false;
        }
    }
}
