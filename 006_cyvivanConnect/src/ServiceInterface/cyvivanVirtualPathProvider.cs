/*
 * Extends the combined virtual path provider with a per-path lookup across children and a file
 * search that skips top-level directories ending in "Archive".
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.IO;
using ServiceStack.VirtualPath;

namespace cyvivan.Connect.ServiceInterface
{
    public class cyvivanVirtualPathProvider : MultiVirtualPathProvider
    {
        public cyvivanVirtualPathProvider(IAppHost appHost, params IVirtualPathProvider[] childProviders) : base(appHost, childProviders)
        {
        }

        /// <summary>
        /// Lazily yields each child's directory at this path, in child order, skipping children
        /// without it.
        /// </summary>
        public IEnumerable<IVirtualDirectory> GetDirectories(string virtualPath)
        {
            foreach (var provider in ChildProviders)
            {
                if (provider.DirectoryExists(virtualPath))
                {
                    yield return provider.GetDirectory(virtualPath);
                }
            }
        }

        public override IEnumerable<IVirtualFile> GetAllMatchingFiles(string globPattern, int maxDepth = int.MaxValue)
        {
            // Union drops duplicates; each kept root directory is searched with maxDepth - 1,
            // being one level down.
            return RootDirectory.GetAllMatchingFiles(globPattern, 0)
                .Union(GetRootDirectories().Where(x => !x.Name.EndsWith("Archive")).SelectMany(y => y.GetAllMatchingFiles(globPattern, maxDepth - 1)));
        }
    }
}
