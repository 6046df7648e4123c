// Stand-in for combit List & Label 25 (combit.ListLabel25, native Windows report renderer): the
// engine object with the members ListLabelReportingPdfCreator calls. It does not read the layout of
// the project file (.lst/.crd/.lbl); it writes the export file from the data and variables it is
// given: PDF (PDFsharp) listing the variables and the data rows, a one-sheet XLSX for Excel
// targets, plain RTF. The designer (a Windows program) is not rebuilt: Design writes the project
// type, the variables and the data (fields and rows) it is given to the project file, so the
// layout file exists afterwards and the caller goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;

namespace combit.ListLabel25
{
    public enum LlProject { Undefined, List, Label, CardList }

    public enum LlLanguage { Default, German, English }

    public enum LlExportTarget { Undefined, Pdf, Excel, Rtf }

    public enum LlExportOption { PdfDocumentSubject, PdfDocumentCreator }

    public enum LlPrintMode { Normal, DirectToPrinter }

    /// <summary>The report variables by name, in the order added.</summary>
    public class VariableCollection : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public void Add(string name, object value)
        {
            _items.RemoveAll(x => x.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
            _items.Add(new KeyValuePair<string, object>(name, value));
        }

        public bool Contains(string name) => _items.Any(x => x.Key.Equals(name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExportConfiguration
    {
        public ExportConfiguration(LlExportTarget exportTarget, string path, string projectFile)
        {
            ExportTarget = exportTarget;
            Path = path;
            ProjectFile = projectFile;
        }

        public LlExportTarget ExportTarget { get; }
        public string Path { get; }
        public string ProjectFile { get; }
        public Dictionary<LlExportOption, string> ExportOptions { get; } = new Dictionary<LlExportOption, string>();
        public Stream PrinterSettingsStream { get; set; }
    }

    /// <summary>The engine's low-level calls: folders and printer settings files (.lsp).</summary>
    public class LlCore
    {
        internal string PreviewTempPath { get; private set; }
        internal string PrinterDefaultsDir { get; private set; }

        public void LlPreviewSetTempPath(string path) => PreviewTempPath = path;

        public void LlSetPrinterDefaultsDir(string path) => PrinterDefaultsDir = path;

        public void LlSetPrinterInPrinterStream(LlProject project, PrinterSettings settings, Stream stream)
        {
            var bytes = Encoding.UTF8.GetBytes(PrinterSettingsText(project, settings));
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
        }

        /// <summary>Writes the printer settings file beside the given project file name.</summary>
        public void LlSetPrinterInPrinterFile(LlProject project, string projectFile, PrinterSettings settings)
        {
            var extension = project == LlProject.CardList ? ".crp" : project == LlProject.Label ? ".lbp" : ".lsp";
            var path = System.IO.Path.ChangeExtension(projectFile, extension);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            File.WriteAllText(path, PrinterSettingsText(project, settings), Encoding.UTF8);
        }

        private static string PrinterSettingsText(LlProject project, PrinterSettings settings)
            => $"[PRINTER]\r\nDeviceName=\"{settings?.PrinterName}\"\r\nProject={project}\r\n";
    }

    public class ListLabel : IDisposable
    {
        public string LicensingInfo { get; set; }
        public LlCore Core { get; } = new LlCore();
        public LlLanguage Language { get; set; }
        public bool AutoDesignerPreview { get; set; }
        public bool AutoShowSelectFile { get; set; }
        public bool AutoShowPrintOptions { get; set; }
        public int MaxRTFVersion { get; set; }
        public string DebugLogFilePath { get; set; }
        public object DataSource { get; set; }
        public VariableCollection Variables { get; } = new VariableCollection();
        public Stream AutoPrinterSettingsStream { get; set; }

        public void Export(ExportConfiguration config)
        {
            if (string.IsNullOrEmpty(config.Path))
                throw new ArgumentException("Export path missing.", nameof(config));

            var title = config.ExportOptions.TryGetValue(LlExportOption.PdfDocumentSubject, out var subject) && !string.IsNullOrEmpty(subject)
                ? subject
                : System.IO.Path.GetFileNameWithoutExtension(config.ProjectFile ?? config.Path);
            config.ExportOptions.TryGetValue(LlExportOption.PdfDocumentCreator, out var creator);
            var tables = ReportTable.From(DataSource);

            switch (config.ExportTarget)
            {
                case LlExportTarget.Pdf:
                    ReportWriter.WritePdf(config.Path, title, creator, Variables, tables);
                    break;
                case LlExportTarget.Excel:
                    ReportWriter.WriteXlsx(config.Path, tables);
                    break;
                case LlExportTarget.Rtf:
                    ReportWriter.WriteRtf(config.Path, title, Variables, tables);
                    break;
                default:
                    throw new NotSupportedException($"Export target '{config.ExportTarget}' is not supported.");
            }
        }

        /// <summary>
        /// No printer driver here: the print job is written as a PDF into the preview folder.
        /// </summary>
        public void Print(LlProject project, string projectFile, bool showPrintOptions, LlPrintMode printMode)
        {
            var dir = Core.PreviewTempPath ?? System.IO.Path.GetTempPath();
            Directory.CreateDirectory(dir);
            var path = System.IO.Path.Combine(dir, $"{System.IO.Path.GetFileNameWithoutExtension(projectFile)}_{DateTime.Now:yyMMdd_HHmmss_fff}.pdf");
            ReportWriter.WritePdf(path, System.IO.Path.GetFileNameWithoutExtension(projectFile), null, Variables, ReportTable.From(DataSource));
        }

        /// <summary>No designer here: the project file is written with what a layout could use (variables, data fields, rows).</summary>
        public void Design(LlProject project, Stream projectFile, Stream printerSettings)
        {
            var text = new StringBuilder($"[PROJECT]\r\nProject={project}\r\n[VARIABLES]\r\n");
            foreach (var variable in Variables)
                text.Append($"{variable.Key}={ReportWriter.Format(variable.Value)}\r\n");
            foreach (var table in ReportTable.From(DataSource))
            {
                text.Append($"[TABLE {table.Name}]\r\nFields={string.Join(";", table.Columns)}\r\n");
                foreach (var row in table.Rows)
                    text.Append($"Row={string.Join(";", row.Select(ReportWriter.Format))}\r\n");
            }
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            projectFile.SetLength(0);
            projectFile.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
        }
    }
}
