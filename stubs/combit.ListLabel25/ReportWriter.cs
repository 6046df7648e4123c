// Stand-in for combit List & Label 25's output: turns the data source into rows and writes them as
// PDF (PDFsharp), XLSX or RTF.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using combit.ListLabel25.DataProviders;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace combit.ListLabel25
{
    internal class ReportTable
    {
        public string Name;
        public List<string> Columns = new List<string>();
        public List<object[]> Rows = new List<object[]>();

        public static List<ReportTable> From(object dataSource)
        {
            switch (dataSource)
            {
                case null:
                    return new List<ReportTable>();
                case DataSet dataSet:
                    return dataSet.Tables.Cast<DataTable>().Select(FromDataTable).ToList();
                case DataTable dataTable:
                    return new List<ReportTable> { FromDataTable(dataTable) };
                case ObjectDataProvider provider:
                    return new List<ReportTable> { FromObjects(provider.Object) };
                default:
                    return new List<ReportTable> { FromObjects(dataSource) };
            }
        }

        private static ReportTable FromDataTable(DataTable dt)
        {
            var table = new ReportTable { Name = dt.TableName };
            table.Columns.AddRange(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            table.Rows.AddRange(dt.Rows.Cast<DataRow>().Select(r => r.ItemArray));
            return table;
        }

        /// <summary>A list gives one row per item, any other object one row; its scalar properties are the columns.</summary>
        private static ReportTable FromObjects(object obj)
        {
            var items = obj is IEnumerable list && !(obj is string) ? list.Cast<object>().Where(x => x != null).ToList() : new List<object> { obj };
            var table = new ReportTable { Name = items.FirstOrDefault()?.GetType().Name };
            if (items.Count == 0) return table;
            if (IsScalar(items[0].GetType()))
            {
                table.Columns.Add("Value");
                table.Rows.AddRange(items.Select(x => new[] { x }));
                return table;
            }
            // Only readable, non-indexed properties of a scalar type become columns, taken from
            // the first item's type. Nested objects and collection properties are dropped, whereas
            // List & Label's own ObjectDataProvider offers them as related tables. An item whose
            // type does not declare a property gets null in that column.
            var properties = items[0].GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsScalar(p.PropertyType)).ToList();
            table.Columns.AddRange(properties.Select(p => p.Name));
            table.Rows.AddRange(items.Select(item => properties.Select(p => p.DeclaringType.IsInstanceOfType(item) ? p.GetValue(item) : null).ToArray()));
            return table;
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }
    }

    internal static class ReportWriter
    {
        public static string Format(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            return value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
        }

        /// <summary>The first table as a workbook with one sheet (header row, then the rows as text).</summary>
        public static void WriteXlsx(string path, List<ReportTable> tables)
        {
            // Only the first table is written, with every value, numbers and dates included, as an
            // inline text cell on one sheet. List & Label's own Excel export instead renders the
            // project's layout.
            var table = tables.FirstOrDefault() ?? new ReportTable();
            var rows = new StringBuilder();
            var all = new[] { table.Columns.Cast<object>().ToArray() }.Concat(table.Rows).ToList();
            for (var r = 0; r < all.Count; r++)
            {
                rows.Append($"<row r=\"{r + 1}\">");
                foreach (var value in all[r])
                    rows.Append($"<c t=\"inlineStr\"><is><t>{SecurityElement.Escape(Format(value))}</t></is></c>");
                rows.Append("</row>");
            }

            const string ns = "http://schemas.openxmlformats.org/";
            var parts = new Dictionary<string, string>
            {
                ["[Content_Types].xml"] = $"<Types xmlns=\"{ns}package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
                ["_rels/.rels"] = $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{ns}officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
                ["xl/workbook.xml"] = $"<workbook xmlns=\"{ns}spreadsheetml/2006/main\" xmlns:r=\"{ns}officeDocument/2006/relationships\"><sheets><sheet name=\"LISSY\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
                ["xl/_rels/workbook.xml.rels"] = $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{ns}officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
                ["xl/worksheets/sheet1.xml"] = $"<worksheet xmlns=\"{ns}spreadsheetml/2006/main\"><sheetData>{rows}</sheetData></worksheet>",
            };

            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (var part in parts)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(part.Key).Open(), new UTF8Encoding(false)))
                        writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + part.Value);
                }
            }
        }


        /// <summary>
        /// The RTF holds the same plain text lines as the PDF (title, variables, then each table's
        /// rows), with no layout from the project file.
        /// </summary>
        public static void WriteRtf(string path, string title, VariableCollection variables, List<ReportTable> tables)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20 ");
            foreach (var line in Lines(title, variables, tables).Select(x => x.Text))
            {
                foreach (var c in line)
                    sb.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? $"\\u{(int)c}?" : c.ToString());
                sb.Append(@"\par ");
            }
            sb.Append("}");
            File.WriteAllText(path, sb.ToString(), Encoding.ASCII);
        }

        /// <summary>
        /// The project's layout is not drawn. The PDF lists the title, the variables and every row
        /// as text, cut every 110 characters, with a new A4 page when a line would come within 50
        /// points of the bottom.
        /// </summary>
        public static void WritePdf(string path, string title, string creator, VariableCollection variables, List<ReportTable> tables)
        {
            if (GlobalFontSettings.FontResolver == null && Environment.OSVersion.Platform == PlatformID.Unix)
                GlobalFontSettings.FontResolver = new FontConfigResolver();

            using (var document = new PdfDocument())
            {
                document.Info.Title = title ?? "";
                document.Info.Subject = title ?? "";
                document.Info.Creator = creator ?? "";
                var regular = new XFont("Arial", 9);
                var bold = new XFont("Arial", 11, XFontStyleEx.Bold);
                PdfPage page = null;
                XGraphics gfx = null;
                double y = 0;
                foreach (var line in Lines(title, variables, tables))
                {
                    var font = line.Bold ? bold : regular;
                    foreach (var part in Wrap(line.Text, 110))
                    {
                        if (page == null || y > page.Height.Point - 50)
                        {
                            gfx?.Dispose();
                            page = document.AddPage();
                            page.Size = PdfSharp.PageSize.A4;
                            gfx = XGraphics.FromPdfPage(page);
                            y = 50;
                        }
                        gfx.DrawString(part, font, XBrushes.Black, new XPoint(40, y));
                        y += font.Height + 2;
                    }
                }
                gfx?.Dispose();
                if (document.PageCount == 0) document.AddPage();
                document.Save(path);
            }
        }

        private static IEnumerable<(string Text, bool Bold)> Lines(string title, VariableCollection variables, List<ReportTable> tables)
        {
            yield return (title ?? "", true);
            yield return ("", false);
            foreach (var variable in variables)
                yield return ($"{variable.Key}: {Format(variable.Value)}", false);
            foreach (var table in tables)
            {
                yield return ("", false);
                yield return ($"{table.Name} ({table.Rows.Count})", true);
                foreach (var row in table.Rows)
                    yield return (string.Join(" | ", table.Columns.Select((c, i) => $"{c}: {Format(row[i])}")), false);
            }
        }

        private static IEnumerable<string> Wrap(string text, int width)
        {
            if (text.Length == 0) yield return text;
            for (var i = 0; i < text.Length; i += width)
                yield return text.Substring(i, Math.Min(width, text.Length - i));
        }
    }

    /// <summary>Finds a TrueType file for a family name with fc-match (fontconfig).</summary>
    internal sealed class FontConfigResolver : IFontResolver
    {
        private readonly ConcurrentDictionary<string, FontResolverInfo> _faces = new ConcurrentDictionary<string, FontResolverInfo>();

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return _faces.GetOrAdd(familyName + "|" + isBold + "|" + isItalic, _ =>
            {
                var pattern = familyName + (isBold ? ":bold" : "") + (isItalic ? ":italic" : "");
                var info = new ProcessStartInfo("fc-match", $"-f \"%{{file}}\" \"{pattern}\"") { UseShellExecute = false, RedirectStandardOutput = true };
                using (var process = Process.Start(info))
                {
                    var file = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return File.Exists(file) ? new FontResolverInfo(file) : null;
                }
            });
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
    }
}
