/*
 * Builds zip archives with SharpZipLib from a file list, into memory or a file, zips one file or a
 * whole folder, and extracts archives. Both list-based methods share ZipFilesToStream, which
 * stores each file under its bare name at compression level 6.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace cyvivan.Connect.ServiceInterface
{
	public static class ZipHelper
	{
        public static byte[] CreateZipBytes(IEnumerable<string> files)
        {
            using (var mem = new MemoryStream())
            {
                ZipFilesToStream(files, mem);
                // ToArray still works after the zip stream has closed the MemoryStream.
                return mem.ToArray();
            }
	    }

        public static bool CreateZipFile(IEnumerable<string> files, string outFile)
        {
            // FileMode.Create overwrites an existing file; the true result is fixed and failures
            // surface as exceptions.
            using(var stream = new FileStream(outFile, FileMode.Create))
                ZipFilesToStream(files, stream);
            return true;
        }

        public static bool CreateZipFile(string inputFile, string outFile)
        {
            using (ZipFile zipFile = ZipFile.Create(outFile))
            {
                zipFile.BeginUpdate();
                // The single entry is named after the input's file name without folders.
                zipFile.Add(inputFile, Path.GetFileName(inputFile));
                zipFile.CommitUpdate();
                zipFile.Close();
            }
            return true;
        }

        static void ZipFilesToStream(IEnumerable<string> InFiles, Stream outputStream)
        {
            using(ZipOutputStream zipOutputStream = new ZipOutputStream(outputStream))
            {
                zipOutputStream.SetLevel(6);
                ZipEntry entry = null;
                byte[] buffer = new byte[4097];
                int len = 0;
                foreach (string filename in InFiles)
                {
                    // Entries keep only file names, so same-named files from different folders
                    // produce duplicate entry names; each gets the current time, not the file's.
                    entry = new ZipEntry(Path.GetFileName(filename));
                    entry.DateTime = System.DateTime.Now;
                    zipOutputStream.PutNextEntry(entry);

                    using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        do
                        {
                            len = stream.Read(buffer, 0, buffer.Length);
                            zipOutputStream.Write(buffer, 0, len);
                        }
                        while (len > 0);
                    }
                }
                // Finish writes the archive's closing directory before the using block disposes
                // the stream.
                zipOutputStream.Finish();
            }
        }

        public static void ZipFolder(string zipFileName, string targetDirectory, bool recurse = true, string filter = "")
        {
            var fz = new FastZip();
            // An empty filter includes every file.
            fz.CreateZip(zipFileName, targetDirectory, recurse, filter);
        }

        public static void Unzip(this string zipFileName, string targetDirectory)
        {
            var fz = new FastZip();
            fz.ExtractZip(zipFileName, targetDirectory, "");
        }
	}
}
