/*
 * Resolves service folders below the application's base directory and provides path and file
 * helpers: folder creation, cleaned, unique and grouped file names, relative paths, drive queries,
 * checksums and Base64. Every read of a folder property creates that folder if it is missing.
 * CreateGroupedPath relies on GetSubFolder too, so the folder it returns a path in already exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Folders of the service (below its base directory) and file and path helpers, in the forms
    /// the updater's Extensions also offers.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// The invalid file-name and path characters are escaped into one character class, so
        /// ClearFileName strips any of them.
        /// </summary>
        private static readonly string s_invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        private static readonly Regex s_invalidCharsRegex = new Regex($"[{Regex.Escape(s_invalidChars)}]");
        /// <summary>
        /// Matches a trailing counter such as "(3)" at the end of a file name without extension.
        /// </summary>
        private static readonly Regex s_uniqueFileNameRegex = new Regex(@"\((\d+)\)$");

        public static string CyvivanConnect_TempDir => GetSubFolder(AppDomain.CurrentDomain.BaseDirectory, "Temp");
        public static string CyvivanConnect_BackupDir => GetSubFolder(AppDomain.CurrentDomain.BaseDirectory, "BACKUP");
        public static string CyvivanConnect_ReportLspDir => GetSubFolder(AppDomain.CurrentDomain.BaseDirectory, "ReportLsp");

        /// <summary>root\sub, created when missing unless createIfMissing is false.</summary>
        public static string GetSubFolder(string root, string sub, bool createIfMissing = true)
        {
            var path = Path.Combine(root, sub);
            if (createIfMissing && !Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>root\sub1\sub2..., created when missing (a failure throws unless supressException).</summary>
        public static string GetSubFolder(this string root, bool supressException, params string[] subFolders)
        {
            return GetSubFolder(supressException, new[] { root }.Concat(subFolders).ToArray());
        }

        public static string GetSubFolder(bool supressException, string parentFolder, params string[] subFolders)
        {
            return GetSubFolder(supressException, new[] { parentFolder }.Concat(subFolders).ToArray());
        }

        public static string GetSubFolder(bool supressException, params string[] folders)
        {
            // Path.Combine restarts at any later rooted segment, so an absolute sub folder
            // replaces the parent.
            var fullpath = Path.Combine(folders);
            if (!Directory.Exists(fullpath))
            {
                try
                {
                    Directory.CreateDirectory(fullpath);
                }
                catch
                {
                    // With supressException the path is returned even though the folder may not
                    // exist.
                    if (!supressException) throw;
                }
            }
            return fullpath;
        }

        /// <summary>A new file name (guid) with the extension in dir (the service's temp folder by default).</summary>
        public static string GetTempFileName(string extension, string dir = null)
        {
            // Path.ChangeExtension appends the extension to the guid text, so "pdf" and ".pdf"
            // give the same name.
            return Path.Combine(dir ?? CyvivanConnect_TempDir, Path.ChangeExtension(Guid.NewGuid().ToString(), extension));
        }

        public static string ClearFileName(string input, string replaceWith = "")
        {
            // Null or empty input is returned as is; otherwise each invalid character becomes
            // replaceWith, e.g. "a/b.txt" becomes "ab.txt" by default.
            return string.IsNullOrEmpty(input) ? input : s_invalidCharsRegex.Replace(input, replaceWith);
        }

        /// <summary>The path, or "name (n).ext" with the next free n when the file exists.</summary>
        public static string GenerateUniquePath(string newPath)
        {
            // Each pass derives the next candidate from the last: "report.pdf" becomes "report
            // (1).pdf", then "report (2).pdf", until no file has that name.
            while (File.Exists(newPath))
            {
                var name = Path.GetFileNameWithoutExtension(newPath);
                var match = s_uniqueFileNameRegex.Match(name);
                name = match.Success
                    ? s_uniqueFileNameRegex.Replace(name, $"({int.Parse(match.Groups[1].Value) + 1})")
                    : name + " (1)";
                // GetDirectoryName gives null for a root path; the empty fallback keeps
                // Path.Combine from throwing.
                newPath = Path.Combine(Path.GetDirectoryName(newPath) ?? "", name + Path.GetExtension(newPath));
            }
            return newPath;
        }

        /// <summary>root\fileName, in a sub folder per month (yyyy-MM), year (yyyy) or file type (extension) as the strategy says.</summary>
        public static string CreateGroupedPath(string root, string fileName, PathStrategy strategy)
        {
            // Any other strategy leaves root unchanged and creates no folder.
            switch (strategy)
            {
                case PathStrategy.GroupByMonth:
                    root = GetSubFolder(root, DateTime.Now.ToString("yyyy-MM"));
                    break;
                case PathStrategy.GroupByYear:
                    root = GetSubFolder(root, DateTime.Now.ToString("yyyy"));
                    break;
                case PathStrategy.GroupByType:
                    // A file without extension goes under "_"; "a.pdf" goes under root\PDF.
                    var type = Path.GetExtension(fileName).TrimStart('.');
                    root = GetSubFolder(root, string.IsNullOrEmpty(type) ? "_" : type.ToUpperInvariant());
                    break;
            }
            return Path.Combine(root, fileName);
        }

        public static string Combine(string path1, string path2)
        {
            // Unlike Path.Combine, a null or empty part just returns the other one.
            if (string.IsNullOrEmpty(path1))
                return path2;
            return string.IsNullOrEmpty(path2) ? path1 : Path.Combine(path1, path2);
        }

        /// <summary>destPath relative to sourceDir.</summary>
        public static string GetRelativePath(string sourceDir, string destPath)
        {
            var fullPath = Path.GetFullPath(destPath);
            // Both URIs end in a separator so MakeRelativeUri treats them as folders; sourceDir
            // must be absolute for the Uri constructor. Example: source C:\a\b and destination
            // C:\a\c\f.txt give "../c/", unescaped and converted to ..\c\, then ..\c\f.txt.
            var pathUri = new Uri(sourceDir.TrimEnd('\\', '/') + Path.DirectorySeparatorChar);
            var folderUri = new Uri(Path.GetDirectoryName(fullPath) + Path.DirectorySeparatorChar);
            return Path.Combine(Uri.UnescapeDataString(pathUri.MakeRelativeUri(folderUri).ToString()).Replace('/', Path.DirectorySeparatorChar), Path.GetFileName(fullPath));
        }

        public static Uri DirectoryToUri(string directory) => new Uri(Path.GetFullPath(directory));

        /// <summary>A virtual path of the service's files (e.g. /SqlTemplates/x.sql) as an absolute file path.</summary>
        public static string ConvertRelativeUriToAbsolutePath(string virtualPath)
        {
            // Leading slashes are trimmed so Path.Combine does not treat the virtual path as
            // rooted and drop the base directory.
            var relative = (virtualPath ?? "").TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative));
        }

        /// <summary>The first of probePaths\fileName that exists.</summary>
        public static bool ProbePaths(string fileName, out string resolvedPath, params string[] probePaths)
        {
            // Probe folders are tried in the given order; resolvedPath is null when none holds the
            // file.
            resolvedPath = probePaths.Select(p => Path.Combine(p, fileName)).FirstOrDefault(File.Exists);
            return resolvedPath != null;
        }

        public static bool IsRootedPath(string path, bool allowUncPath)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            // A UNC path counts as rooted only when allowed; otherwise whatever Path.IsPathRooted
            // accepts, or a drive letter followed by a backslash, counts.
            if (path.StartsWith(@"\\"))
                return allowUncPath;
            return Path.IsPathRooted(path) || Regex.IsMatch(path, @"^[a-zA-Z]:\\");
        }

        public static bool IsNetworkPath(string path)
        {
            // Any UNC path counts as network; otherwise the path's root must equal the name of a
            // network drive, e.g. "Z:\".
            if (path.StartsWith(@"\\"))
                return true;
            var root = Path.GetPathRoot(path);
            return DriveInfo.GetDrives().Any(d => d.Name == root && d.DriveType == DriveType.Network);
        }

        public static long FreeDiskSpace(string path)
        {
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            // Among ready drives whose name prefixes the root, the longest name wins; -1 means no
            // drive matched.
            var drive = DriveInfo.GetDrives().Where(d => d.IsReady && root.StartsWith(d.Name))
                .OrderByDescending(d => d.Name.Length).FirstOrDefault();
            return drive?.TotalFreeSpace ?? -1;
        }

        public static string GetSHA256Checksum(string file)
        {
            using (var stream = File.OpenRead(file))
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
        }

        public static string FileToBase64(string path) => Convert.ToBase64String(File.ReadAllBytes(path));
    }
}
