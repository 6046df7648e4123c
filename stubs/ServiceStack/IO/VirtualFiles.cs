// Stand-in for ServiceStack's virtual files (v4 names: ServiceStack.IO, ServiceStack.VirtualPath):
// a folder on disk, the embedded resources of an assembly, and several of these as one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ServiceStack.VirtualPath;

namespace ServiceStack.IO
{
    public interface IVirtualNode
    {
        /// <summary>A file's folder; a folder itself.</summary>
        IVirtualDirectory Directory { get; }
        string Name { get; }
        /// <summary>The path below the provider's root, with '/' separators.</summary>
        string VirtualPath { get; }
        /// <summary>The path on disk, or the manifest name of an embedded resource.</summary>
        string RealPath { get; }
        bool IsDirectory { get; }
    }

    /// <summary>
    /// Only text and stream reads are offered here, while ServiceStack's IVirtualFile also has
    /// members such as Length, Extension and OpenText.
    /// </summary>
    public interface IVirtualFile : IVirtualNode
    {
        string ReadAllText();
        Stream OpenRead();
    }

    public interface IVirtualDirectory : IVirtualNode
    {
        IVirtualDirectory ParentDirectory { get; }
        IEnumerable<IVirtualFile> Files { get; }
        IEnumerable<IVirtualDirectory> Directories { get; }
        IVirtualFile GetFile(string virtualPath);
        IVirtualDirectory GetDirectory(string virtualPath);
        /// <summary>Files whose name matches the glob (* and ?); maxDepth 0 is this folder only.</summary>
        IEnumerable<IVirtualFile> GetAllMatchingFiles(string globPattern, int maxDepth = int.MaxValue);
    }

    /// <summary>
    /// This stub's provider has no GetFile or FileExists, both of which ServiceStack's
    /// IVirtualPathProvider offers, so a file is found here only through a directory's GetFile.
    /// </summary>
    public interface IVirtualPathProvider
    {
        IVirtualDirectory RootDirectory { get; }
        bool DirectoryExists(string virtualPath);
        IVirtualDirectory GetDirectory(string virtualPath);
        /// <summary>The folders directly below the root.</summary>
        IEnumerable<IVirtualDirectory> GetRootDirectories();
        IEnumerable<IVirtualFile> GetAllMatchingFiles(string globPattern, int maxDepth = int.MaxValue);
    }
}

namespace ServiceStack.VirtualPath
{
    using ServiceStack.IO;

    public abstract class VirtualDirectoryBase : IVirtualDirectory
    {
        protected VirtualDirectoryBase(string name, IVirtualDirectory parent)
        {
            Name = name;
            ParentDirectory = parent;
        }

        public IVirtualDirectory Directory => this;
        public IVirtualDirectory ParentDirectory { get; }
        public string Name { get; }
        public bool IsDirectory => true;
        public string VirtualPath => ParentDirectory == null ? "" : Combine(ParentDirectory.VirtualPath, Name);
        public abstract string RealPath { get; }
        public abstract IEnumerable<IVirtualFile> Files { get; }
        public abstract IEnumerable<IVirtualDirectory> Directories { get; }

        internal static string Combine(string dir, string name) => string.IsNullOrEmpty(dir) ? name : dir + "/" + name;

        public IVirtualDirectory GetDirectory(string virtualPath)
        {
            IVirtualDirectory dir = this;
            foreach (var part in (virtualPath ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dir = dir?.Directories.FirstOrDefault(d => d.Name.Equals(part, StringComparison.OrdinalIgnoreCase));
            }
            return dir;
        }

        public IVirtualFile GetFile(string virtualPath)
        {
            var path = (virtualPath ?? "").Replace('\\', '/').Trim('/');
            var slash = path.LastIndexOf('/');
            var dir = slash < 0 ? this : GetDirectory(path.Substring(0, slash));
            var name = path.Substring(slash + 1);
            return dir?.Files.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<IVirtualFile> GetAllMatchingFiles(string globPattern, int maxDepth = int.MaxValue)
        {
            var glob = new Regex("^" + Regex.Escape(globPattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            var matchPath = globPattern.Contains("/");
            foreach (var file in Files.Where(f => glob.IsMatch(matchPath ? f.VirtualPath : f.Name)))
                yield return file;
            if (maxDepth <= 0)
                yield break;
            foreach (var file in Directories.SelectMany(d => d.GetAllMatchingFiles(globPattern, maxDepth - 1)))
                yield return file;
        }
    }

    public abstract class VirtualFileBase : IVirtualFile
    {
        protected VirtualFileBase(string name, IVirtualDirectory directory)
        {
            Name = name;
            Directory = directory;
        }

        public IVirtualDirectory Directory { get; }
        public string Name { get; }
        public bool IsDirectory => false;
        public string VirtualPath => VirtualDirectoryBase.Combine(Directory.VirtualPath, Name);
        public abstract string RealPath { get; }
        public abstract string ReadAllText();
        public abstract Stream OpenRead();
    }

    public abstract class AbstractVirtualPathProviderBase : IVirtualPathProvider
    {
        protected AbstractVirtualPathProviderBase(IAppHost appHost)
        {
            AppHost = appHost;
        }

        public IAppHost AppHost { get; }
        public abstract IVirtualDirectory RootDirectory { get; }
        public virtual bool DirectoryExists(string virtualPath) => GetDirectory(virtualPath) != null;
        public virtual IVirtualDirectory GetDirectory(string virtualPath) => RootDirectory.GetDirectory(virtualPath);
        public virtual IEnumerable<IVirtualDirectory> GetRootDirectories() => RootDirectory.Directories;

        public virtual IEnumerable<IVirtualFile> GetAllMatchingFiles(string globPattern, int maxDepth = int.MaxValue)
            => RootDirectory.GetAllMatchingFiles(globPattern, maxDepth);
    }

    /// <summary>The files below a folder on disk.</summary>
    public class FileSystemVirtualPathProvider : AbstractVirtualPathProviderBase
    {
        public FileSystemVirtualPathProvider(IAppHost appHost, string rootDirectoryPath) : base(appHost)
        {
            RootDirectory = new FileSystemVirtualDirectory(new DirectoryInfo(rootDirectoryPath), null);
        }

        public override IVirtualDirectory RootDirectory { get; }
    }

    public class FileSystemVirtualDirectory : VirtualDirectoryBase
    {
        private readonly DirectoryInfo _dir;

        public FileSystemVirtualDirectory(DirectoryInfo dir, IVirtualDirectory parent) : base(dir.Name, parent)
        {
            _dir = dir;
        }

        public override string RealPath => _dir.FullName;

        public override IEnumerable<IVirtualFile> Files
            => _dir.Exists ? _dir.GetFiles().Select(f => new FileSystemVirtualFile(f, this)) : Enumerable.Empty<IVirtualFile>();

        public override IEnumerable<IVirtualDirectory> Directories
            => _dir.Exists ? _dir.GetDirectories().Select(d => new FileSystemVirtualDirectory(d, this)) : Enumerable.Empty<IVirtualDirectory>();
    }

    public class FileSystemVirtualFile : VirtualFileBase
    {
        private readonly FileInfo _file;

        public FileSystemVirtualFile(FileInfo file, IVirtualDirectory directory) : base(file.Name, directory)
        {
            _file = file;
        }

        public override string RealPath => _file.FullName;
        public override string ReadAllText() => File.ReadAllText(_file.FullName);
        public override Stream OpenRead() => _file.OpenRead();
    }

    /// <summary>
    /// The embedded resources below the namespace of the given type: the dots of a manifest name
    /// are folders, its last two parts the file name (Folder.Sub.Name.ext is Folder/Sub/Name.ext).
    /// </summary>
    public class ResourceVirtualPathProvider : AbstractVirtualPathProviderBase
    {
        public ResourceVirtualPathProvider(IAppHost appHost, Type baseTypeInAssembly) : base(appHost)
        {
            var assembly = baseTypeInAssembly.Assembly;
            var prefix = baseTypeInAssembly.Namespace + ".";
            var root = new ResourceVirtualDirectory("", null);
            foreach (var resourceName in assembly.GetManifestResourceNames().Where(n => n.StartsWith(prefix)))
            {
                var parts = resourceName.Substring(prefix.Length).Split('.');
                var dir = root;
                for (var i = 0; i < parts.Length - 2; i++)
                    dir = dir.GetOrAddDirectory(parts[i]);
                var name = parts.Length < 2 ? parts[0] : parts[parts.Length - 2] + "." + parts[parts.Length - 1];
                dir.FileList.Add(new ResourceVirtualFile(name, dir, assembly, resourceName));
            }
            RootDirectory = root;
        }

        public override IVirtualDirectory RootDirectory { get; }
    }

    public class ResourceVirtualDirectory : VirtualDirectoryBase
    {
        internal readonly List<IVirtualFile> FileList = new List<IVirtualFile>();
        private readonly List<ResourceVirtualDirectory> _dirs = new List<ResourceVirtualDirectory>();

        public ResourceVirtualDirectory(string name, IVirtualDirectory parent) : base(name, parent) { }

        public override string RealPath => VirtualPath;
        public override IEnumerable<IVirtualFile> Files => FileList;
        public override IEnumerable<IVirtualDirectory> Directories => _dirs;

        internal ResourceVirtualDirectory GetOrAddDirectory(string name)
        {
            var dir = _dirs.FirstOrDefault(d => d.Name == name);
            if (dir == null)
                _dirs.Add(dir = new ResourceVirtualDirectory(name, this));
            return dir;
        }
    }

    public class ResourceVirtualFile : VirtualFileBase
    {
        private readonly Assembly _assembly;
        private readonly string _resourceName;

        public ResourceVirtualFile(string name, IVirtualDirectory directory, Assembly assembly, string resourceName) : base(name, directory)
        {
            _assembly = assembly;
            _resourceName = resourceName;
        }

        public override string RealPath => _resourceName;

        public override string ReadAllText()
        {
            using (var reader = new StreamReader(OpenRead()))
                return reader.ReadToEnd();
        }

        public override Stream OpenRead() => _assembly.GetManifestResourceStream(_resourceName);
    }

    /// <summary>Several providers as one; a path is looked up in them in the given order.</summary>
    public class MultiVirtualPathProvider : AbstractVirtualPathProviderBase
    {
        public MultiVirtualPathProvider(IAppHost appHost, params IVirtualPathProvider[] childProviders) : base(appHost)
        {
            ChildProviders = childProviders.ToList();
            RootDirectory = new MultiVirtualDirectory(ChildProviders);
        }

        protected IList<IVirtualPathProvider> ChildProviders { get; }

        /// <summary>The files and folders of every child's root.</summary>
        public override IVirtualDirectory RootDirectory { get; }

        public override bool DirectoryExists(string virtualPath) => ChildProviders.Any(p => p.DirectoryExists(virtualPath));

        public override IVirtualDirectory GetDirectory(string virtualPath)
            => ChildProviders.Select(p => p.GetDirectory(virtualPath)).FirstOrDefault(d => d != null);

        public override IEnumerable<IVirtualDirectory> GetRootDirectories() => ChildProviders.SelectMany(p => p.GetRootDirectories());

        public override IEnumerable<IVirtualFile> GetAllMatchingFiles(string globPattern, int maxDepth = int.MaxValue)
            => ChildProviders.SelectMany(p => p.GetAllMatchingFiles(globPattern, maxDepth));

        private class MultiVirtualDirectory : VirtualDirectoryBase
        {
            private readonly IList<IVirtualPathProvider> _providers;

            public MultiVirtualDirectory(IList<IVirtualPathProvider> providers) : base("", null)
            {
                _providers = providers;
            }

            public override string RealPath => null;
            public override IEnumerable<IVirtualFile> Files => _providers.SelectMany(p => p.RootDirectory.Files);
            public override IEnumerable<IVirtualDirectory> Directories => _providers.SelectMany(p => p.RootDirectory.Directories);
        }
    }
}

namespace ServiceStack
{
    using ServiceStack.IO;

    public static class VirtualPathExtensions
    {
        public static bool Exists(this IVirtualNode node) => node != null;

        public static bool IsFile(this IVirtualNode node) => node != null && !node.IsDirectory;
    }
}
