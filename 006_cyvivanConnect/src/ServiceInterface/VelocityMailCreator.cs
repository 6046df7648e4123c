/*
 * Turns a mail template, a culture and a data context into an EmailMessage whose addresses,
 * subject, body and file names are Velocity-merged against one value dictionary. CreateValues
 * builds that dictionary from the culture's mail variables, the context's readable properties and
 * dynamic data, extra values and a helper, then evaluates the variables nobody overrode.
 * CreateEmailMessages merges every field and, unless told to skip them, collects attachments
 * through CreateAttachment. CreateAttachment either copies a file or renders a report for each
 * sub-context using the injected repository, data provider and creator. Finish clones the
 * attachment template, sets its path, name and media type, and can copy the file elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ServiceStack;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Builds mails from the Velocity mail templates. A template sees the public properties of the
    /// data context by name ($Order, $MailTo, $Institution, ...), the context itself as
    /// $DataContext, its dynamic data, the mail variables of the culture and $helper
    /// (VelocityHelper).
    /// </summary>
    public class VelocityMailCreator : IMailCreator
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(VelocityMailCreator));
        /// <summary>
        /// Used when a mail gives no culture, and as the base whose variables fill in names the
        /// mail's culture lacks.
        /// </summary>
        private const string DEFAULT_CULTURE = "de-DE";

        private readonly IConfigurationManager _configManager;
        private readonly cyvivanConnectState _state;

        public VelocityMailCreator(IConfigurationManager configManager, cyvivanConnectState state)
        {
            _configManager = configManager;
            _state = state;
        }

        /// <summary>
        /// Property-injected; report attachments call all three, so they must be set before a mail
        /// with report attachments is built.
        /// </summary>
        public IReportRepository ReportRepository { get; set; }
        public IReportDataProvider ReportDataProvider { get; set; }
        public IReportCreator ReportCreator { get; set; }

        /// <summary>
        /// resolveLocal adds the mail variables of the current UI culture (set to the mail's
        /// culture while a mail is processed).
        /// </summary>
        public string MergeString(string template, object dataContext, bool isHtml = false, bool resolveLocal = true, Dictionary<string, object> extraValues = null)
        {
            // Null or empty templates are returned as they are, without building the value
            // dictionary.
            if (string.IsNullOrEmpty(template))
                return template;
            // With resolveLocal false no culture is passed on, so CreateValues adds no mail
            // variables at all.
            return CreateValues(dataContext, resolveLocal ? CultureInfo.CurrentUICulture.Name : null, extraValues).EvalVelocity(template);
        }

        public EmailMessage CreateEmailMessages(IOrmLiteDbContext dbContext, string culture, string templateName, IMailContext dataContext, bool skipAttachments = false)
        {
            // The same resolved culture then picks the template, the report-template body and the
            // mail variables.
            culture = culture.WithDefault(DEFAULT_CULTURE);
            var template = _configManager.MailTemplates.GetTemplate(templateName, culture);
            var values = CreateValues(dataContext, culture, null);

            var body = template.Body;
            // Body text wins; only when it is blank and a BodyTemplate is named is the HTML
            // content read from the report templates, and either one is merged below.
            if (string.IsNullOrWhiteSpace(body) && !string.IsNullOrWhiteSpace(template.BodyTemplate))
                body = _configManager.ReportTemplates.GetHtmlContent(template.BodyTemplate, culture);

            // From and To fall back to the institution's mail and the context's MailTo when their
            // merged templates are empty. The subject collapses every whitespace run to one space
            // and is trimmed, e.g. " Booking\n   confirmed " becomes "Booking confirmed".
            var message = new EmailMessage
            {
                From = Merge(values, template.From).WithDefault(dataContext?.Institution?.Mail),
                ReplyTo = Merge(values, template.ReplyTo),
                To = Merge(values, template.To).WithDefault(dataContext?.MailTo),
                Cc = Merge(values, template.Cc),
                Bcc = Merge(values, template.Bcc),
                Subject = Regex.Replace(values.EvalVelocity(template.Subject ?? string.Empty), @"\s+", " ").Trim(),
                Body = values.EvalVelocity(body ?? string.Empty),
                Filename = Merge(values, template.Filename),
                IsHtml = template.IsHtml,
                InlineCss = template.InlineCss,
                PushNotification = template.PushNotification,
                Attachments = new List<AttachmentTemplate>()
            };

            // Checked after merging and fallback, so a To that evaluates to blanks with no MailTo
            // fails here, before any attachment is built.
            if (string.IsNullOrWhiteSpace(message.To))
                throw new ArgumentException($"Mail '{templateName}' has no recipient.");

            // When attachments are skipped, Attachments stays an empty list, not null.
            if (!skipAttachments)
            {
                // Safe() lets a null template list count as empty; each template may yield zero,
                // one or several attachments.
                foreach (var attachmentTemplate in template.AttachmentsTemplates.Safe())
                    message.Attachments.AddRange(CreateAttachment(dbContext, culture, attachmentTemplate, dataContext));
            }

            return message;
        }

        /// <summary>
        /// A file, or a report per sub-context of the attachment's scope (ll2*_ctx: data from the
        /// database, ll2*_list: the context itself); print types print and attach nothing. The
        /// attachment's Ignore, merged, "true" leaves it out.
        /// </summary>
        public IEnumerable<AttachmentTemplate> CreateAttachment(IOrmLiteDbContext dbContext, string culture, AttachmentTemplate attachmentTemplate, IMailContext dataContext)
        {
            // Built from the whole mail context; report attachments name their files from
            // per-sub-context values instead.
            var values = CreateValues(dataContext, culture, null);
            var result = new List<AttachmentTemplate>();
            // Only a merged Ignore equal to "true" in any casing skips the attachment; null or any
            // other text keeps it.
            if (Merge(values, attachmentTemplate.Ignore)?.Equals("true", StringComparison.OrdinalIgnoreCase) == true)
                return result;
            // Checked before the type switch, so a template with PDF manipulations fails whatever
            // its type.
            if (attachmentTemplate.PdfManipulations.NotNullOrEmpty())
                throw new NotSupportedException($"PDF manipulations of mail attachments are not supported ({attachmentTemplate.Path ?? attachmentTemplate.ReportId}).");

            switch (attachmentTemplate.Type)
            {
                case AttachmentType.file:
                    var path = Merge(values, attachmentTemplate.Path);
                    // Relative paths are resolved through PathHelper; an empty path stays empty
                    // and then fails the existence check.
                    if (!string.IsNullOrEmpty(path) && !Path.IsPathRooted(path))
                        path = PathHelper.ConvertRelativeUriToAbsolutePath(path);
                    if (!File.Exists(path))
                        throw new FileNotFoundException($"Mail attachment '{path}' not found.", path);
                    // The default file name is the source file's own name.
                    result.Add(Finish(attachmentTemplate, path, values, Path.GetFileName(path)));
                    break;

                case AttachmentType.Report:
                case AttachmentType.ll2pdf_ctx:
                case AttachmentType.ll2excel_ctx:
                case AttachmentType.ll2print_ctx:
                case AttachmentType.ll2pdf_list:
                case AttachmentType.ll2excel_list:
                case AttachmentType.ll2print_list:
                    result.AddRange(CreateReportAttachments(dbContext, culture, attachmentTemplate, dataContext));
                    break;

                default:
                    throw new NotSupportedException($"Mail attachments of type '{attachmentTemplate.Type}' are not supported.");
            }

            return result;
        }

        private IEnumerable<AttachmentTemplate> CreateReportAttachments(IOrmLiteDbContext dbContext, string culture, AttachmentTemplate attachmentTemplate, IMailContext dataContext)
        {
            var type = attachmentTemplate.Type;
            // The _list types read report data from the mail context; Report and the _ctx types
            // query the database.
            var fromContext = type == AttachmentType.ll2pdf_list || type == AttachmentType.ll2excel_list || type == AttachmentType.ll2print_list;
            var print = type == AttachmentType.ll2print_ctx || type == AttachmentType.ll2print_list;
            // Excel is requested only by the excel types; every other type requests PDF, and the
            // report's export target may still change that below.
            var requested = type == AttachmentType.ll2excel_ctx || type == AttachmentType.ll2excel_list ? ReportOutputType.Excel : ReportOutputType.Pdf;

            // Looked up with UserAccountRole.None; a missing report throws before any sub-context
            // is processed.
            var report = ReportRepository.GetTemplateById(dbContext, UserAccountRole.None, attachmentTemplate.ReportId)
                         ?? throw new NotFoundException($"Report '{attachmentTemplate.ReportId}' of the mail attachment not found.");

            var result = new List<AttachmentTemplate>();
            // One report per sub-context of the scope; a scope without sub-contexts gives no
            // attachment.
            foreach (var ctx in dataContext.GetSubContexts(attachmentTemplate.Scope))
            {
                // Only plain Report attachments fill in dynamic report data, and only for
                // sub-contexts that can hold it.
                if (type == AttachmentType.Report && attachmentTemplate.DynamicReportData != null && ctx is IHasDynamicReportData dynamicData)
                    DataContextExtensions.EnsureDynamicReportData(dynamicData, attachmentTemplate.DynamicReportData);

                ReportData data;
                try
                {
                    // A NoDataFoundException skips just this sub-context unless the template asks
                    // for an error on missing data; other exceptions always propagate.
                    data = fromContext ? ReportDataProvider.GetDataFromMailContext(report, ctx) : ReportDataProvider.GetDataFromDb(dbContext, report, ctx);
                }
                catch (NoDataFoundException ex) when (!attachmentTemplate.ReportThrowErrorOnNoDataFound)
                {
                    s_log.Info($"Report '{report.Name}' has no data for the mail attachment; left out. {ex.Message}");
                    continue;
                }

                // The report data is disposed after printing or rendering, including when the
                // print path continues.
                using (data)
                {
                    // Print types send the report to the printer and add nothing, so the result
                    // can be empty.
                    if (print)
                    {
                        ReportCreator.CreateAndPrintReport(report, data);
                        continue;
                    }

                    // The report's export target decides the actual format and extension, starting
                    // from the requested one.
                    var format = report.EvalExportTargetFormat(requested);
                    // A random GUID name keeps report files in the shared temp directory apart.
                    var file = Path.Combine(PathHelper.CyvivanConnect_TempDir, $"{Guid.NewGuid():N}.{format.Extension}");
                    ReportCreator.CreateReport(report, data, format.Format, file);
                    // The name is merged against this sub-context's values, so reports of one
                    // scope can get distinct names. Without a FileNameTemplate it is ReportName,
                    // or else the report's name, plus the extension, e.g. "Invoice.pdf".
                    result.Add(Finish(attachmentTemplate, file, CreateValues(ctx, culture, null), $"{attachmentTemplate.ReportName.WithDefault(report.Name)}.{format.Extension}"));
                }
            }
            return result;
        }

        private static AttachmentTemplate Finish(AttachmentTemplate attachmentTemplate, string path, Dictionary<string, object> values, string defaultName)
        {
            // Works on a clone, so the configured template is never changed and every result is
            // its own object.
            var attachment = attachmentTemplate.Clone();
            attachment.Path = path;
            attachment.FileNameTemplate = Merge(values, attachmentTemplate.FileNameTemplate).WithDefault(defaultName);
            // Without a configured media type, the type is taken from the extension of the final
            // file name.
            attachment.MediaType = attachmentTemplate.MediaType.WithDefault(MimeTypes.GetMimeType(attachment.FileNameTemplate));

            // A non-blank merged CopyTo directory is created if needed and receives a copy under
            // the final file name, overwriting an existing file.
            var copyTo = Merge(values, attachmentTemplate.CopyTo);
            if (!string.IsNullOrWhiteSpace(copyTo))
            {
                Directory.CreateDirectory(copyTo);
                File.Copy(path, Path.Combine(copyTo, attachment.FileNameTemplate), true);
            }
            return attachment;
        }

        private static string Merge(Dictionary<string, object> values, string template)
        {
            // Null or empty templates stay as they are; merged results are trimmed.
            return string.IsNullOrEmpty(template) ? template : values.EvalVelocity(template).Trim();
        }

        /// <summary>
        /// The mail variables of the culture (null: none), those of the default culture where the
        /// culture has none of that name; then the data context's values, which win.
        /// </summary>
        private Dictionary<string, object> CreateValues(object dataContext, string variablesCulture, Dictionary<string, object> extraValues)
        {
            // Case-insensitive keys, so $order and $Order reach the same value.
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var variables = new Dictionary<string, MailVariable>(StringComparer.OrdinalIgnoreCase);
            if (variablesCulture != null && _configManager?.MailTemplates != null)
            {
                // Default-culture variables come first and are overwritten by same-named ones of
                // the requested culture. For example, a variable defined in both de-DE and en-US
                // resolves to the en-US value for en-US.
                foreach (var variable in _configManager.MailTemplates.GetAllVariables(DEFAULT_CULTURE)
                             .Concat(_configManager.MailTemplates.GetAllVariables(variablesCulture.WithDefault(DEFAULT_CULTURE))))
                {
                    variables[variable.Name] = variable;
                    values[variable.Name] = variable.Value;
                }
            }

            if (dataContext != null)
            {
                // Indexers and write-only properties are skipped; a getter that throws is logged
                // at debug level and its value left out.
                foreach (var property in dataContext.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    try
                    {
                        // Context properties overwrite mail variables of the same name, and
                        // dynamic data below overwrites both.
                        values[property.Name] = property.GetValue(dataContext);
                    }
                    catch (Exception ex)
                    {
                        s_log.Debug($"Mail value '{property.Name}' could not be read: {ex.Message}");
                    }
                }
                if (dataContext is IHasDynamicData dynamicData)
                {
                    foreach (var entry in dynamicData.DynamicDataTransient.Safe())
                        values[entry.Key] = entry.Value;
                }
                values["DataContext"] = dataContext;
            }

            // Extra values override everything before them. The helper is set after them, so it
            // cannot be overridden, and it is in place before the variables below are evaluated.
            foreach (var entry in extraValues.Safe())
                values[entry.Key] = entry.Value;
            values["helper"] = new VelocityHelper(_configManager, _state);

            // A mail variable may itself use the values (e.g. a signature with $Institution.Name).
            foreach (var variable in variables.Values.Where(v => ReferenceEquals(values[v.Name], v.Value)))
                values[variable.Name] = values.EvalVelocity(variable.Value);

            // Only variables whose entry is still the very value loaded (ReferenceEquals) were
            // evaluated, once each; a variable replaced by the context or by extra values keeps
            // the replacing value.
            return values;
        }
    }
}
