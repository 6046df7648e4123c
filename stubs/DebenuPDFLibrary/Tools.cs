// Stand-in helpers of the Debenu Quick PDF Library stand-in: the programs of poppler-utils and
// fontconfig that do the work the native library did itself (page images, text, embedded images,
// finding TrueType fonts by name).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Fonts;

namespace DebenuPDFLibrary
{
    internal static class Tools
    {
        /// <summary>Runs the program and returns its exit code; a program that is missing gives -1.</summary>
        public static int Run(string program, out string output, params string[] args)
        {
            output = string.Empty;
            var info = new ProcessStartInfo(program, string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                CreateNoWindow = true,
            };
            try
            {
                using (var process = Process.Start(info))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    error.Wait();
                    return process.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return -1;
            }
        }

        private static string Quote(string arg)
        {
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>A fresh path in the temp folder; nothing is created there.</summary>
        public static string TempPath(string extension = "")
        {
            return Path.Combine(Path.GetTempPath(), "quickpdf-" + Guid.NewGuid().ToString("N") + extension);
        }

        public static void Delete(params string[] paths)
        {
            foreach (var path in paths)
            {
                try
                {
                    if (File.Exists(path)) File.Delete(path);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Finds the font file for a family name with fc-match (e.g. "Arial" gives the closest installed
    /// font, DejaVu Sans on Debian); bold or italic that the file lacks is simulated.
    /// </summary>
    internal sealed class FontConfigResolver : IFontResolver
    {
        private readonly ConcurrentDictionary<string, FontResolverInfo> _faces = new ConcurrentDictionary<string, FontResolverInfo>();

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return _faces.GetOrAdd(familyName + "|" + isBold + "|" + isItalic, _ =>
            {
                var pattern = familyName + (isBold ? ":bold" : "") + (isItalic ? ":italic" : "");
                if (Tools.Run("fc-match", out var found, "-f", "%{file}|%{weight}|%{slant}", pattern) != 0) return null;
                var parts = found.Split('|');
                if (parts.Length < 3 || !File.Exists(parts[0])) return null;
                int.TryParse(parts[1], out var weight);
                int.TryParse(parts[2], out var slant);
                // fontconfig weights: 80 regular, 200 bold; slant 0 roman, 100 italic.
                return new FontResolverInfo(parts[0], isBold && weight < 200, isItalic && slant == 0);
            });
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}
