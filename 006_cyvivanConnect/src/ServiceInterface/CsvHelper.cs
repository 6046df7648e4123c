/*
 * Writes a DataTable to a UTF-8 CSV file, overwriting any existing file. It writes one header row
 * from the column captions, then one row per DataRow, with every field wrapped in the text
 * separator. CleanCsvValue normalizes each field before it is written, and CsvWriteOptions
 * supplies the separators.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace cyvivan.Connect.ServiceInterface {
    public class CsvHelper {
        
        public void WriteToFile(DataTable dt, string path, CsvWriteOptions options = null) {
            // A null table, or one without columns, writes nothing, not even an empty file.
            if (dt == null || dt.Columns.Count == 0) return;

            if (options == null) {
                options = new CsvWriteOptions();
            }

            var separator = StringHelper.WithDefault(options.FieldSep, ";");
            var newLine = StringHelper.WithDefault(options.NewLine, Environment.NewLine);
            // Only a null TextSep falls back to a double quote; an empty string is kept, so fields
            // are then written without wrapping.
            var strSep = options.TextSep ?? "\"";

            var fieldCount = dt.Columns.Count;
            // Embedded quotes in values are doubled only when the text separator is a double
            // quote; header captions are always escaped, because they use the default argument.
            var isEscapableSeparator = !string.IsNullOrWhiteSpace(strSep) && strSep == "\"";

            using (var w = new StreamWriter(path, false, Encoding.UTF8)) {
                // Headers
                for (var i = 0; i < fieldCount; i++) {
                    var cleaned = CleanCsvValue(dt.Columns[i].Caption);
                    if (i == fieldCount - 1) {
                        w.Write(strSep + cleaned + strSep + newLine);
                    } else {
                        w.Write(strSep + cleaned + strSep + separator);
                    }
                }

                // Values
                foreach (DataRow row in dt.Rows) {
                    for (var i = 0; i < fieldCount; i++) {
                        // Binary columns are written as an empty wrapped field.
                        var value = dt.Columns[i].DataType == typeof(byte[])
                            ? string.Empty
                            : CleanCsvValue(row[i]?.ToString(), isEscapableSeparator);
                        if (i == fieldCount - 1) {
                            w.Write($"{strSep}{value}{strSep}{newLine}");
                        } else {
                            w.Write($"{strSep}{value}{strSep}{separator}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Typographic quotes become straight quotes before escaping, so they get doubled too: He
        /// said “hi” becomes He said ""hi"". Line breaks of any style become the replacement
        /// string, so a multi-line value stays on one CSV row. Whitespace-only input yields an
        /// empty field.
        /// </summary>
        private static string CleanCsvValue(string input, bool escapeDoubleQuotes = true, string replaceLinebreaks="\u000B" ) {
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;
            var s = new StringBuilder(input);
            s = s.Replace("„", "\"");
            s = s.Replace("“", "\"");
            s = s.Replace("”", "\"");
            s = s.Replace("’", "\"");
            s = s.Replace("‘", "\"");
            if (escapeDoubleQuotes) {
                s = s.Replace("\"", "\"\""); // keep doubles for escaping
            }

            if (replaceLinebreaks != null) {
                s = s.Replace("\r\n", replaceLinebreaks);
                s = s.Replace("\r", replaceLinebreaks);
                s = s.Replace("\n", replaceLinebreaks);
            }

            return s.ToString().SafeTrim();
        }
    }



    public class CsvWriteOptions {
        // " by default - " will be replaced to "" automatically
        public string TextSep { get; set; } = "\"";

        // CRLF by default
        public string NewLine { get; set; } = "\r\n";

        // ; by default
        public string FieldSep { get; set; } = ";";
    }
}
