/*
 * Turns report data into files or print jobs through the List & Label engine, and opens its
 * designer. CSV output is written directly from a DataSet or DataTable. Every other output builds
 * a new engine instance, attaches the data and variables, and exports, prints or designs. Printer
 * settings come from a settings file stored next to the report in the config directory, or from
 * defaults for the default printer. A static lock serialises all engine work across instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using cyvivan.Connect.ServiceModel;

using ServiceStack;
using ServiceStack.Logging;
using KeyValuePair = System.Collections.Generic.KeyValuePair<string, string>;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Reporting service provider: <a href="http://www.list-and-label.de/documentation/html/systemvoraussetzungen.html">List&Label</a> report designer (Version 2.5 )
    /// </summary>
    public class ListLabelReportingPdfCreator : IReportCreator
    {
        protected static ILog log = LogManager.GetLogger(typeof(ListLabelReportingPdfCreator));
        
        //some engine override variables
        private readonly IConfigurationManager _configManager;
        
        /// <summary>
        /// Installed printers; every engine path needs at least one, and settings files are checked
        /// against these names.
        /// </summary>
        private readonly AvailablePrinters _printers;

        /// <summary>
        /// Static, so CreateReport, CreateAndPrintReport and OpenDesigner never run at the same
        /// time, even from different instances of this class.
        /// </summary>
        private static readonly object s_syncLock = new object();

        public ListLabelReportingPdfCreator(IConfigurationManager configManager, AvailablePrinters printers)
        {
            _configManager = configManager;
            _printers = printers;
        }

        ~ListLabelReportingPdfCreator()
        {
            Dispose();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds a fresh engine per call, which the caller disposes through its using block. It
        /// throws before touching the engine when no printer is installed.
        /// </summary>
        private ListLabel CreateLl()
        {
            if (_printers.Empty())
            {

                log.Warn("Warning: Could not find any printer. Reporting requires at least one fully configured printer.");
                throw new Exception("Warning: Could not find any printer. Reporting requires at least one fully configured printer.");
            }

            log.Debug("LL21 reporting engine is initializing...");

            var ll = new ListLabel
                         {
                             LicensingInfo = "<LICENSING_INFO>"
                         };
            // Preview temp files and printer-defaults files go to fixed application directories
            // rather than the engine's defaults.
            ll.Core.LlPreviewSetTempPath(PathHelper.CyvivanConnect_TempDir);
            ll.Core.LlSetPrinterDefaultsDir(PathHelper.CyvivanConnect_ReportLspDir);
            ll.Language = LlLanguage.German;
            ll.AutoDesignerPreview = false; //designer does display preview only when opend in embedded mode
            // The automatic file-selection and print-options dialogs are switched off here.
            ll.AutoShowSelectFile = false;
            ll.AutoShowPrintOptions = false;
            ll.MaxRTFVersion = 1040; //2010
            // The relative log path is applied only when no debug log path is already set, so an
            // existing setting is kept.
            if (string.IsNullOrWhiteSpace(ll.DebugLogFilePath))
            {
                ll.DebugLogFilePath = "Logs\\combit.log";
            }

            log.Debug("LL21 reporting engine initialized.");
            return ll;
        }

        public void CreateReport(InternalReport report, ReportData data, ReportOutputType outputType, string outputPath)
        {
            // The CSV branch also runs under the lock, although it never creates an engine.
            lock (s_syncLock)
            {
                if (outputType == ReportOutputType.Csv)
                {
                    log.Debug("Starting manual csv export...");
                    var headerAndResultWriter = new CsvHelper();
                    // Only the first table of a DataSet is written; any further tables are
                    // ignored.
                    var dataSet = data.DataSource as DataSet;
                    if (dataSet != null)
                    {
                        headerAndResultWriter.WriteToFile((dataSet).Tables[0], outputPath);
                    }
                    else
                    {
                        var dataTable = data.DataSource as DataTable;
                        if (dataTable != null)
                        {
                            headerAndResultWriter.WriteToFile(dataTable, outputPath);
                        }
                        else
                        {
                            // A null data source also lands here, and the message then shows an
                            // empty type name.
                            throw new NotSupportedException(
                                $"CSV-Export of type {data.DataSource?.GetType()} not supported yet.");
                        }
                    }

                    log.Debug("CSV export complete: " + outputPath);

                    // Returning here keeps CSV requests from reaching the engine export below.
                    return; //done here
                }
                using (var ll = CreateLl())
                {
                    // DataSet and DataTable are bound directly. Any other object is wrapped in
                    // ObjectDataProvider, so the engine can reach nested properties.
                    if (data.DataSource is DataSet || data.DataSource is DataTable)
                    {
                        ll.DataSource = data.DataSource;
                    }
                    else
                    {
                        ll.DataSource = new ObjectDataProvider(data.DataSource); //enable deep reporting for complex object like dtos
                    }

                    if (!data.ReportVariables.IsNullOrEmpty())
                    {
                        foreach (var variable in data.ReportVariables)
                        {
                            // Caller variables are added before EnsureNecessaryReportVariables
                            // runs. A caller-supplied Druckvorschau value is therefore kept, not
                            // overwritten.
                            ll.Variables.Add(variable.Key, variable.Value);
                        }
                    }
                    EnsureNecessaryReportVariables(ll.Variables);

                    // The report file at report.Path is the project that gets exported; outputPath
                    // is where the result is written.
                    var exportConfig = new ExportConfiguration(ConvertTargetFormat(outputType), outputPath, report.Path);

                    exportConfig.ExportOptions[LlExportOption.PdfDocumentSubject] = report.Name; //prep pdf export
                    // The null-conditional leaves the creator field null when no institution is
                    // configured.
                    exportConfig.ExportOptions[LlExportOption.PdfDocumentCreator] = _configManager.Institution?.Name;

                    /*
                     * List & Label searches for the LSP file with the .rpx file in the following order:
                     * a) The application must submit the LSP file as a Stream. This can be a file stream.
                     * b) If the application wants to use a LSP file in a specific directory, it can set the LlPreviewSetTempPath & LlSetPrinterDefaultsDir function.
                     * c) If a LSP file exists in the same directory, it is taken
                     * d) If a LSP file exists in the CYVIVAN configuration directory AND (!) the CYVIVAN list folder, it is taken
                     */
                    using (var stream = GetLspStream(ll, report.Path))
                    {
                        // The stream lives only for the export call and is disposed right after
                        // it. This closes the settings file or releases the memory stream returned
                        // by GetLspStream.
                        exportConfig.PrinterSettingsStream = stream;
                        ll.Export(exportConfig);
                    }

                    log.Debug(
                        $@"PDF attachment created from report '{report.Name}' ('{report.Path}') at '{outputPath}.");

                }
            }
        }

        public void CreateAndPrintReport(InternalReport report, ReportData data)
        {
            lock (s_syncLock)
            {
                using (var ll = CreateLl())
                {
                    if (data.DataSource is DataSet || data.DataSource is DataTable)
                    {
                        ll.DataSource = data.DataSource;
                    }
                    else
                    {
                        ll.DataSource = new ObjectDataProvider(data.DataSource); //enable deep reporting for complex object like dtos
                    }

                    if (!data.ReportVariables.IsNullOrEmpty())
                    {
                        foreach (var variable in data.ReportVariables)
                        {
                            ll.Variables.Add(variable.Key, variable.Value);
                        }
                    }
                    EnsureNecessaryReportVariables(ll.Variables);

                    // Prints straight to the printer. No settings stream is attached here, unlike
                    // the export and designer paths.
                    ll.Print(GetProjectType(report.Path), report.Path, false,
                        LlPrintMode.DirectToPrinter);

                    log.Debug(
                        $@"Print job created from report '{report.Name}' ('{report.Path}')");
                }
            }
        }

        /// <summary>
        /// Guarantees that the Druckvorschau variable exists, defaulting to false, so reports that
        /// reference it still resolve when the caller did not supply it.
        /// </summary>
        private void EnsureNecessaryReportVariables(VariableCollection variables)
        {
            if (!variables.Contains("Druckvorschau"))
            {
                variables.Add("Druckvorschau", false);
            }
        }

        /// <summary>
        /// Converts entity output type to List &amp; Label format
        /// </summary>
        /// <param name="input">The entity output type</param>
        /// <returns>The List &amp; Label output type</returns>
        private LlExportTarget ConvertTargetFormat(ReportOutputType input)
        {
            // Each supported output type maps to an engine export target. Anything unmapped
            // becomes Undefined.
            switch (input)
            {
                case ReportOutputType.Pdf:
                    return LlExportTarget.Pdf;
                case ReportOutputType.Excel:
                    return LlExportTarget.Excel;
                // CSV is handled before export in CreateReport, so this Rtf mapping is not reached
                // from there.
                case ReportOutputType.Csv: //not supported by ll -> faking...
                    return LlExportTarget.Rtf;
                default:
                    return LlExportTarget.Undefined;
            }
        }

        public void OpenDesigner(string reportPath, ReportData data)
        {
            lock (s_syncLock)
            {
                using (var ll = CreateLl())
                {
                    if (data.DataSource is DataSet || data.DataSource is DataTable)
                    {
                        ll.DataSource = data.DataSource;
                    }
                    else
                    {
                        ll.DataSource = new ObjectDataProvider(data.DataSource); //enable deep reporting for complex object like dtos
                    }

                    if (!data.ReportVariables.IsNullOrEmpty())
                    {
                        foreach (var variable in data.ReportVariables)
                        {
                            ll.Variables.Add(variable.Key, variable.Value); //add designer variable. pdf not available in design mode.
                        }
                    }

                    EnsureNecessaryReportVariables(ll.Variables);

                    // GetLspStream may also create the settings file in the config directory and
                    // copy it next to the report, before the designer opens.
                    using (var lspStream = GetLspStream(ll, reportPath))
                    {
                        // OpenOrCreate means a report path that does not exist yet gives an empty
                        // new file for the designer to fill.
                        using (var fileStream = new FileStream(reportPath, FileMode.OpenOrCreate))
                        {
                            ll.AutoPrinterSettingsStream = lspStream;
                            var projectType = GetProjectType(reportPath);
                            ll.Design(projectType, fileStream, lspStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get printer settings
        /// </summary>
        private Stream GetLspStream(ListLabel ll, string reportPath)
        {
            // GetLspPath always returns the config-directory path. It creates the file there first
            // if it is missing and printers exist.
            var lspPath = GetLspPath(ll, reportPath);
            log.Info("Use printer settings file (lsp): " + lspPath);

            if (!lspPath.IsNullOrEmptyAfterTrim() && File.Exists(lspPath))
            {
                // Takes the first DeviceName="..." attribute from the settings text. For example,
                // DeviceName="Office A" yields the device name Office A.
                var match = Regex.Match(File.ReadAllText(lspPath), "DeviceName=\"([^\"]+)\"");
                if (match.Success && match.Groups.Count > 1)
                {
                    var curPrinter = match.Groups[1].Value;
                    log.Info("Device name in printer settings file: " + curPrinter);
                    // The file is used only when its device is an installed printer, compared with
                    // RobustEquals. Otherwise execution falls through to the in-memory defaults.
                    if (_printers.All().Any(x => x.RobustEquals(curPrinter)))
                    {
                        // The caller owns this open file stream and must dispose it.
                        return new FileStream(lspPath, FileMode.Open);
                    }
                    log.Warn($"Device {curPrinter} is not installed on local machine.");
                }
                else
                {
                    log.Warn($"Could not retrieve device name from printer settings file ({lspPath}).");
                }
            }

            // This is reached when the settings file is absent, unreadable for a device name, or
            // names a printer that is not installed.
            if (!_printers.Empty())
            {
                log.Warn("Serving default printer settings from memory stream. (May not work under user LOCAL_SYSTEM.)");

                var printerSettings = CreateDefaultPrinterSettings();
                var memoryStream = new MemoryStream();
                // Writes default settings for the default printer into the memory stream, using
                // the project type of the report.
                ll.Core.LlSetPrinterInPrinterStream(GetProjectType(reportPath), printerSettings, memoryStream);
                return memoryStream;
            }

            // Only reached when no printer exists, which CreateLl already rejects earlier in the
            // public methods.
            throw new InvalidOperationException("No printer installed on local machine. Cannot create report.");
        }

        private string GetLspPath(ListLabel ll, string reportPath)
        {
            LlProject projectType = GetProjectType(reportPath);
            // The path is derived from the report path after stripping ".original", with the
            // extension swapped for the settings extension. For example,
            // C:\lists\Invoice.lst.original becomes C:\lists\Invoice.lsp. The project type still
            // comes from the unstripped ".original" extension, so it defaults to List.
            var lspFilePath = Path.ChangeExtension(NormalizeReportPath(reportPath), GetPrinterSettingsExtension(projectType));
            var lspFileName = Path.GetFileName(lspFilePath);

            // Only the file name is kept; the settings file itself is always looked up in the
            // config directory.
            var configLspFilePath = Path.Combine(PathHelper.CyvivanConnect_ReportLspDir, lspFileName); //always local
            if (!File.Exists(configLspFilePath))
            {
                if (!_printers.Empty())
                {
                    log.Info("Create new default LSP at: " + configLspFilePath);

                    var printerSettings = CreateDefaultPrinterSettings();
                    //point to lls-file intentionally otherwise printer settings file create file in local lsp-path
                    var fileNameBecauseLlMisbehaves = Path.ChangeExtension(configLspFilePath, Path.GetExtension(reportPath));
                    ll.Core.LlSetPrinterInPrinterFile(projectType, fileNameBecauseLlMisbehaves, printerSettings);
                }
                else
                {
                    throw new InvalidOperationException("Could not find printer.");
                }
            }

            // Copying into the report's folder is best effort. A failure is only logged, and the
            // config-directory path is still returned.
            try
            {
                //update common list lsp
                if (!File.Exists(lspFilePath))
                {
                    // An existing settings file beside the report is never overwritten.
                    File.Copy(configLspFilePath, lspFilePath);
                }
            }
            catch (Exception e)
            {
                log.Warn("Could not copy local lsp into list folder.", e);
            }

            return configLspFilePath;
        }

        private string NormalizeReportPath(string path)
        {
            // A case-insensitive check for a trailing ".original". A null path passes through as
            // null.
            return path?.EndsWith(".original", StringComparison.CurrentCultureIgnoreCase) == true ?
                path.Replace(".original", String.Empty) :
                path;
        }

        /// <summary>
        /// The settings carry only the default printer name, which gives the engine a real driver
        /// to work with.
        /// </summary>
        private PrinterSettings CreateDefaultPrinterSettings()
        {
            //help list and label to find driver for e.g., char width correction...
            return new PrinterSettings { PrinterName = _printers.GetDefaultPrinterName() };
        }

        /// <summary>
        /// Determines which filetype the report has
        /// </summary>
        /// <param name="reportPath">the actual report path on disk</param>
        /// <returns>The list &amp; label file type</returns>
        private static LlProject GetProjectType(string reportPath)
        {
            // A null, empty or whitespace path yields Undefined. Any other extension than .crd or
            // .lbl, including none, counts as a List project.
            if (!reportPath.IsNullOrEmptyAfterTrim())
            {
                switch (Path.GetExtension(reportPath).ToLower())
                {
                    case ".crd":
                        return LlProject.CardList;
                    case ".lbl":
                        return LlProject.Label;
                    default:
                        return LlProject.List;
                }
            }

            return LlProject.Undefined;
        }

        private static string GetPrinterSettingsExtension(LlProject llProject)
        {
            // Undefined and List both fall to ".lsp". Only CardList (".crp") and Label (".lbp")
            // differ.
            switch (llProject)
            {
                case LlProject.CardList:
                    return ".crp";
                case LlProject.Label:
                    return ".lbp";
                case LlProject.List:
                default:
                    return ".lsp";
            }
        }

    }
}
