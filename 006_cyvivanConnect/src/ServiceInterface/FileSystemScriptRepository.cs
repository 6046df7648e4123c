/*
 * Loads C# script templates from the .cstmpl files of the ScriptTemplates folder into the base
 * class cache, keyed by bare file name with no culture, and compiles each one as it is loaded.
 * Each container wraps a Script whose Id is a new GUID on every load, so Ids change after each
 * reload. Files on disk are marked IsCustom, and embedded resources get a .original copy written
 * beside their absolute path. Save and the delete methods archive the current file into the
 * ScriptTemplates backup folder before they overwrite or delete it.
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
    public class FileSystemScriptRepository : FileSystemRepositoryBase<ScriptContainer>, IScriptRepository
    {
        private const string DEFAULT_DIR = "ScriptTemplates";
        private const string DEFAULT_EXT = "cstmpl";

        public FileSystemScriptRepository(cyvivanVirtualPathProvider pathProvider)
            : base(pathProvider, DEFAULT_DIR, DEFAULT_EXT)
        {
        }

        /// <summary>
        /// Lazy iterator: reading and compiling happen as the base class enumerates. A compile
        /// failure is logged and leaves CompiledObject null, so a request for that compiled script
        /// gets nothing.
        /// </summary>
        protected override IEnumerable<ScriptContainer> ExtractTemplatesFromFiles(IEnumerable<IVirtualFile> files)
        {
            foreach (var file in files)
            {
                var name = Path.GetFileNameWithoutExtension(file.Name);
                var content = file.ReadAllText();

                var container = new ScriptContainer()
                {
                    Key = name,
                    IsResourceFile = this.IsResourceFile(file),
                    Script = new Script()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = name,
                        Content = content
                    }
                };

                if (container.IsResourceFile)
                {
                    #region SAVE ORIGINAL

                    // The parent directory name, with underscores replaced by hyphens, is
                    // substituted into the path, the same as in the mail template repository.
                    container.Path = PathHelper.ConvertRelativeUriToAbsolutePath(file.VirtualPath)
                        .Replace(file.Directory.Name, file.Directory.Name.Replace('_', '-'));

                    try
                    {
                        // copy the initial version of the embedded resource
                        string initialScriptPath = (container.Path + ".original")
                            .Replace(file.Directory.Name, file.Directory.Name.Replace('_', '-'));

                        // make directories
                        string dir = Path.GetDirectoryName(initialScriptPath);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }

                        // save original script content
                        File.WriteAllText(initialScriptPath, content, Encoding.UTF8);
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
                    // Only files found on disk are flagged; resource scripts leave IsCustom
                    // untouched.
                    container.Script.IsCustom = true;
                }

                // Blank content is not compiled, so such containers keep a null CompiledObject.
                if (!String.IsNullOrWhiteSpace(content))
                {
                    try
                    {
                        container.CompiledObject = ScriptHelper.CreateCustomCodeProcessor(name, content);
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"Could not compile custom script '{name}'!", ex);
                    }
                }
                yield return container;
            }
        }

        /// <summary>
        /// With a predicate, containers whose Script is null are dropped before the predicate is
        /// called. Without one, every cached container is returned.
        /// </summary>
        public List<ScriptContainer> GetAll(Func<Script, bool> predicate = null)
        {
            if (predicate != null)
            {
                return this.TemplateCache.All().Where(c => c.Script != null && predicate(c.Script)).ToList();
            }

            return this.TemplateCache.All().ToList();
        }

        /// <summary>
        /// Throws for a null or empty name instead of returning false.
        /// </summary>
        public bool TryGet(string name, out ScriptContainer container)
        {
            name.ThrowIfNullOrEmpty(nameof(name));
            return this.TemplateCache.TryGetValue(name, out container);
        }

        public bool Contains(string name)
        {
            name.ThrowIfNullOrEmpty(nameof(name));
            return this.TemplateCache.ContainsKey(name);
        }

        /// <summary>
        /// The script must already be cached under its Name, or NotFoundException is thrown. The
        /// delete action archives and removes the file. Any other action archives a copy and then
        /// overwrites the file with script.Content in UTF-8.
        /// </summary>
        public void Save(Script script, DbChangeAction dbChangeAction = DbChangeAction.update)
        {
            script.ThrowIfNull(nameof(script));
            script.Name.ThrowIfNull(nameof(script.Name));

            if (!this.TemplateCache.TryGetValue(script.Name, out ScriptContainer container))
                throw new NotFoundException($"Script {script.Name} was not found!");

            if (dbChangeAction == DbChangeAction.delete)
            {
                // backup old file with date attached
                this.ArchiveFile(container.Path, DEFAULT_DIR, true);
                log.Info($"Deleted script {script.Name} to {container.Path}");
                return;
            }

            // backup old file with date attached
            this.ArchiveFile(container.Path, DEFAULT_DIR);
            File.WriteAllText(container.Path, script.Content, Encoding.UTF8);

            log.Info($"Updated script {script.Name} to {container.Path}");
        }

        /// <summary>
        /// Performs the same archive-and-delete as Save with the delete action, looked up by bare
        /// script name.
        /// </summary>
        public void DeleteReport(string name)
        {
            if (!this.TemplateCache.TryGetValue(name, out ScriptContainer container))
                throw new NotFoundException($"Script {name} was not found!");

            this.ArchiveFile(container.Path, DEFAULT_DIR, true);
            log.Info($"Deleted script {name}.");
        }

        /// <summary>
        /// Archives and deletes the script's file, the same as DeleteReport. Only a null name is
        /// rejected up front.
        /// </summary>
        public void DeleteCustomized(string name)
        {
            name.ThrowIfNull(nameof(name));

            if (!this.TemplateCache.TryGetValue(name, out ScriptContainer container))
                throw new NotFoundException($"Script {name} was not found!");

            this.ArchiveFile(container.Path, DEFAULT_DIR, true);
            log.Info($"Reset script {name} to default");
        }
    }
}
