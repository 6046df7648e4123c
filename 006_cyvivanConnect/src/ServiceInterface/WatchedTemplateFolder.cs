using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack.IO;
using ServiceStack.Logging;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// A template folder (e.g. "SqlTemplates") as every virtual path provider holds it: the
    /// embedded resources and the folder of the same name in the program folder. FilesChanged is
    /// raised when a file of the extension changes in a folder on disk.
    /// </summary>
    public class WatchedTemplateFolder : IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(WatchedTemplateFolder));

        private readonly cyvivanVirtualPathProvider _pathProvider;
        private readonly string _pattern;
        private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        private EventHandler _filesChanged;

        public WatchedTemplateFolder(cyvivanVirtualPathProvider pathProvider, string templateDir, string extension)
        {
            _pathProvider = pathProvider;
            TemplateDir = templateDir;
            _pattern = "*." + extension.TrimStart('.');
        }

        public string TemplateDir { get; }

        /// <summary>
        /// The watchers start with the first subscriber.
        /// </summary>
        public event EventHandler FilesChanged
        {
            add
            {
                lock (_watchers)
                {
                    _filesChanged += value;
                    if (_watchers.Count == 0)
                        StartWatching();
                }
            }
            remove
            {
                lock (_watchers)
                {
                    _filesChanged -= value;
                }
            }
        }

        /// <summary>
        /// All files of the extension below the folder, from every provider in provider order.
        /// </summary>
        public IEnumerable<IVirtualFile> LoadFiles()
        {
            return _pathProvider.GetDirectories(TemplateDir)
                .SelectMany(dir => dir.GetAllMatchingFiles(_pattern))
                .ToList();
        }

        /// <summary>
        /// The files matching the pattern in another folder of the providers (a virtual path such
        /// as "ReportTemplates/de-DE"), down to maxDepth folder levels below it.
        /// </summary>
        public IEnumerable<IVirtualFile> LoadFiles(string virtualDir, string globPattern, int maxDepth)
        {
            return _pathProvider.GetDirectories(virtualDir)
                .SelectMany(dir => dir.GetAllMatchingFiles(globPattern, maxDepth))
                .ToList();
        }

        private void StartWatching()
        {
            // The folder of the program folder, where the config services write edits, is watched from the start, also
            // on a fresh install where the first edit would create it.
            try
            {
                Directory.CreateDirectory(PathHelper.ConvertRelativeUriToAbsolutePath(TemplateDir));
            }
            catch (Exception ex)
            {
                s_log.Warn($"Could not create template folder '{TemplateDir}'.", ex);
            }
            foreach (var dir in _pathProvider.GetDirectories(TemplateDir))
            {
                var realPath = dir.RealPath;
                if (string.IsNullOrEmpty(realPath) || !Path.IsPathRooted(realPath) || !Directory.Exists(realPath))
                    continue;

                try
                {
                    var watcher = new FileSystemWatcher(realPath, _pattern) { IncludeSubdirectories = true };
                    watcher.Changed += OnChanged;
                    watcher.Created += OnChanged;
                    watcher.Deleted += OnChanged;
                    watcher.Renamed += OnChanged;
                    watcher.EnableRaisingEvents = true;
                    _watchers.Add(watcher);
                }
                catch (Exception ex)
                {
                    s_log.Warn($"Could not watch template folder '{realPath}'.", ex);
                }
            }
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            s_log.Debug($"Template file changed: {e.FullPath}");
            _filesChanged?.Invoke(this, e);
        }

        public void Dispose()
        {
            lock (_watchers)
            {
                _watchers.ForEach(x => x.Dispose());
                _watchers.Clear();
            }
        }
    }
}
