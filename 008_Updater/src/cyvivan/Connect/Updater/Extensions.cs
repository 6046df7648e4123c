/*
 * Helper extensions for the updater: creating folders, including ones under roaming application
 * data and temp, making file names valid and unique, sizing directories and free disk space,
 * computing relative paths and SHA-256 checksums, a null-tolerant union, and a registry check for
 * .NET Framework 4.7.2. Every folder helper ends in the params overload of GetSubFolder, which
 * combines the segments and creates the result. GenerateUniquePath calls CreateUniqueFileName
 * repeatedly until the path is free. The only shared state is the static regexes, built once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.Updater
{
    public static class Extensions
    {
        /// <summary>
        /// Characters that are invalid in file names or paths are escaped into one character class,
        /// so ClearFileName strips all of them with a single Replace.
        /// </summary>
        private static string s_regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        private static Regex s_invalidCharsRegex = new Regex(string.Format(@"[{0}]", Regex.Escape(s_regexSearch)));

        /// <summary>
        /// Creates the folder when it is missing. With supressException true, a failed creation is
        /// swallowed and the path is returned anyway, so callers cannot assume the folder exists.
        /// </summary>
        public static string GetSubFolder(this string parentFolder, string directoryName, bool supressException = false)
        {
            var subfolders = new[] { parentFolder, directoryName };
            return GetSubFolder(supressException, subfolders);
        }

        public static string GetSubFolder(bool supressException, string parentFolder, params string[] subFolders)
        {
            // Union also drops duplicate segments, so ("C:\a", "b", "b") combines to C:\a\b, not
            // C:\a\b\b.
            return GetSubFolder(supressException, new[] { parentFolder }.Union(subFolders).ToArray());
        }

        public static string GetSubFolder(bool supressException, params string[] folders)
        {
            var fullpath = Path.Combine(folders);
            if (!Directory.Exists(fullpath))
            {
                try
                {
                    Directory.CreateDirectory(fullpath);
                }
                catch
                {
                    if (!supressException) throw;
                }
            }
            return fullpath;
        }

        public static string GetTempFileName(string extension, string dir)
        {
            // Only a name is produced: a fresh GUID with the extension applied. Nothing is created
            // on disk, and dir is not checked.
            var fileName = Guid.NewGuid().ToString();
            fileName = Path.ChangeExtension(fileName, extension);

            return Path.Combine(dir, fileName);
        }

        public static string ClearFileName(this string input, string replaceWith = "")
        {
            // Null or empty input is returned unchanged. With the default replaceWith, "a:b?.txt"
            // becomes "ab.txt".
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            return s_invalidCharsRegex.Replace(input, replaceWith);
        }

        public static long GetDirectorySize(string path, string pattern = "*.*")
        {
            var files = Directory.GetFiles(path, pattern, SearchOption.AllDirectories);

            // Sums the lengths of every matching file in the whole tree, with a long accumulator
            // so totals above the int range still fit.
            return files.Aggregate<string, long>(0, (current, t) => current + new FileInfo(t).Length);
        }

        static Regex uniqueFileNameRegex = new Regex(@"\((\d+)\)$");
        /// <summary>
        /// Renames until no file exists at the path, checking files only. For example, if
        /// report.txt is taken the result is "report (1).txt", and if that is also taken, "report
        /// (2).txt".
        /// </summary>
        public static string GenerateUniquePath(this string newPath)
        {
            while (File.Exists(newPath))
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(newPath);
                string directory = Path.GetDirectoryName(newPath);
                string extension = Path.GetExtension(newPath);
                fileNameWithoutExtension = fileNameWithoutExtension.CreateUniqueFileName();
                newPath = Path.Combine(directory, fileNameWithoutExtension + (extension.StartsWith(".") ? "" : ".") + extension);
            }

            return newPath;
        }


        static string CreateUniqueFileName(this string fileNameWithoutExtension)
        {
            var match = uniqueFileNameRegex.Match(fileNameWithoutExtension);

            if (match.Success)
            {
                // A trailing counter is incremented, so "report (41)" becomes "report (42)". If
                // the digits overflow int, ToInt gives 0 and the counter becomes (1).
                var number = ToInt(match.Groups[1].Value);

                fileNameWithoutExtension = uniqueFileNameRegex.Replace(fileNameWithoutExtension, string.Format("({0})", (number + 1)));
            }
            else
            {
                fileNameWithoutExtension += " (1)";
            }

            return fileNameWithoutExtension;
        }



        public static int ToInt(this string input)
        {
            int output;

            // The parse result is ignored, so null, non-numeric or out-of-range input yields 0.
            int.TryParse(input, out output);

            return output;
        }

        public static string ITEM_AppDataDir
        {
            get
            {
                // Each read makes sure the folder exists. Creation errors propagate because
                // exceptions are not suppressed.
                return GetSubFolder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fabrikam");
            }
        }

        public static string ITEM_TempDir
        {
            get
            {
                return GetSubFolder(Path.GetTempPath(), "Fabrikam");
            }
        }

        /// <summary>
        /// Returns the free bytes on the drive holding path, or -1 when no ready drive has that
        /// root.
        /// </summary>
        public static long FreeDiskSpace(this string path)
        {
            return GetTotalFreeSpace(Path.GetPathRoot(path));
        }

        private static long GetTotalFreeSpace(this string driveName)
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                // The comparison is ordinal and case-sensitive, so the root must match
                // DriveInfo.Name exactly, for example "C:\".
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        /// <summary>
        /// Makes destPath's folder relative to sourceDir and re-appends the file name. For example,
        /// sourceDir C:\app and destPath C:\app\bin\x.dll give "bin/", then "bin\", then
        /// "bin\x.dll".
        /// </summary>
        public static string GetRelativePath(string sourceDir, string destPath)
        {
            var fullRoot = destPath;
            if (!Path.IsPathRooted(destPath))
                fullRoot = Path.GetFullPath(destPath);

            // The trailing backslash makes Uri treat the last segment as a directory. Without it,
            // MakeRelativeUri would resolve against the parent folder.
            Uri pathUri = new Uri(sourceDir + @"\");
            Uri folderUri = new Uri(Path.GetDirectoryName(fullRoot) + @"\");

            // Unescaping restores characters such as spaces that Uri percent-encodes, and forward
            // slashes are turned back into backslashes.
            return Path.Combine(Uri.UnescapeDataString(pathUri.MakeRelativeUri(folderUri).ToString()).Replace("/", @"\"), Path.GetFileName(fullRoot));
        }

        public static string GetSHA256Checksum(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var sha = new SHA256Managed();
                var checksum = sha.ComputeHash(stream);
                // The digest becomes 64 uppercase hex characters with the dashes removed.
                return BitConverter.ToString(checksum).Replace("-", String.Empty);
            }
        }

        /// <summary>
        /// Union of two lists with graceful handling of null lists
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        public static IEnumerable<T> RobustUnion<T>(this IEnumerable<T> list1, IEnumerable<T> list2)
        {
            if (list1 == null && list2 == null)
            {
                return new List<T>();
            }
            else if (list1 == null)
            {
                return list2;
            }
            else if (list2 == null)
            {
                return list1;
            }

            // Duplicates are removed only when both lists are non-null. A lone list is returned as
            // is, duplicates included.
            return list1.Union(list2);
        }

        public static ValidationResult HasFramework472()
        {
            try
            {
                // Reads the 32-bit registry view. A missing key makes OpenSubKey return null, and
                // the resulting exception is caught below as a failure result.
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    string releaseValue = ndpKey.GetValue("Release")?.ToString() ?? "";
                    int version;
                    // A missing or non-numeric Release value parses as false and is reported as
                    // not installed. Values of 461808 or higher pass.
                    if (int.TryParse(releaseValue, out version) && version >= 461808)
                    {
                        return new ValidationResult(true, null);
                    }
                    else
                    {
                        return new ValidationResult(false, ".NET Framework 4.7.2 not installed.");
                    }
                }
            }
            catch (Exception ex)
            {
                return new ValidationResult(false, "Could determine version of current .net framework: " + ex?.Message);
            }
        }

    }
}
