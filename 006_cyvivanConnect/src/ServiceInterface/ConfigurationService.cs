/*
 * Exposes the administrative configuration endpoints of a ServiceStack service. It reads and saves
 * settings, and lists, reads, writes and deletes SQL templates, mail templates, mail variables,
 * mail files, mail reports, report templates, report files and scripts. Most handlers check their
 * required fields, then pass the request to a store on ConfigurationManager or to ReportRepository
 * and return an empty or wrapped response. Previews differ: they build a data context from a
 * stored mail, from an order via loadMailContext, or from sample data, and merge it into a
 * template with MailCreator. Saving the settings also asks MaintenanceService for a restart, and
 * file exports are returned as zipped Base64 text.
 */
using System;
using System.Linq;
using System.IO;

using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.OrmLite;
using ServiceStack.FluentValidation;

using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{ 
    /// <summary>
    /// Each request DTO reaches its own Any overload, which ServiceStack selects by the DTO's type.
    /// </summary>
    public class ConfigurationService : ServiceBase
    {
        /// <summary>
        /// ServiceStack's container fills these public settable properties through autowiring.
        /// MailCreator and MailSender are used only by the previews, and the order, user and course
        /// repositories only by loadMailContext. DataContextRepository is used only by the mail
        /// preview, and ReportRepository only by the report template and report file handlers.
        /// </summary>
        public IMailCreator MailCreator { get; set; }
        public IMailSender MailSender { get; set; }
        public IOrderRepository OrderRepository { get; set; }
        public IUserAccountRepository UserRepository { get; set; }
        public ICourseRepository CourseRepository { get; set; }
        public IReportRepository ReportRepository { get; set; }
        public IDataContextRepository DataContextRepository { get; set; }

        public GetConfigResponse Any(GetConfig request)
        {
            // The settings are returned as ConfigurationManager holds them, with no field left out
            // or filtered.
            return new GetConfigResponse
            {
                Configuration = ConfigurationManager.Settings,
            };
        }

        public SetConfigResponse Any(SetConfig request)
        {
            // This repeats the check in SetConfigValidator, so a missing configuration is still
            // rejected with ArgumentException when that validator does not run.
            if (request == null || request.Configuration == null)
            {
                throw new ArgumentException("Configuration object missing.");
            }

            // The save comes before the restart request, so a restart is only asked for once the
            // save has returned. If the save throws, no restart is requested.
            ConfigurationManager.Save(request.Configuration);

            // notify system on restart
            using (var maintenanceService = base.TryResolve<MaintenanceService>())
            {
                // The MaintenanceService is resolved from the container and disposed by the using
                // block right after the restart call.
                maintenanceService.Any(new RestartService());
            }

            return new SetConfigResponse();
        }

        public AllSqlTemplatesResponse Any(AllSqlTemplates request)
        {
            var templates = ConfigurationManager.SqlTemplates.GetAllQueries(request.Group);

            return new AllSqlTemplatesResponse
            {
                Templates = templates,
            };
        }
        public GetSqlTemplateResponse Any(GetSqlTemplate request)
        {
            // A query is addressed by Group, Name and Type together, the same key that
            // DeleteSqlTemplate passes on.
            var command = ConfigurationManager.SqlTemplates.GetQuery(request.Group, request.Name, request.Type);

            return new GetSqlTemplateResponse
            {
                SqlCommand = command,
            };
        }

        public SetSqlTemplateResponse Any(SetSqlTemplate request)
        {
            if (request.SqlCommand == null)
            {
                throw new ArgumentNullException("request.SqlCommand");
            }

            // DbChangeAction is handed to the store together with the command. Only a null command
            // is rejected here.
            ConfigurationManager.SqlTemplates.SetCommand(request.SqlCommand, request.DbChangeAction);

            return new SetSqlTemplateResponse();
        }

        public DeleteSqlTemplateResponse Any(DeleteSqlTemplate request)
        {
            // Group and Name must be non-empty, while Type is passed on unchecked.
            request.Group.ThrowIfNullOrEmpty();
            request.Name.ThrowIfNullOrEmpty();

            ConfigurationManager.SqlTemplates.DeleteCustomizedQuery(request.Group, request.Name, request.Type);

            return new DeleteSqlTemplateResponse();
        }

        public ResetSqlTemplatesCacheResponse Any(ResetSqlTemplatesCache request)
        {
            ConfigurationManager.SqlTemplates.Reset();

            return new ResetSqlTemplatesCacheResponse();
        }

        public AllMailTemplatesResponse Any(AllMailTemplates request)
        {
            var templates = ConfigurationManager.MailTemplates.GetAllTemplates(request.Culture);

            return new AllMailTemplatesResponse
            {
                Templates = templates,
            };
        }

        public GetMailTemplateResponse Any(GetMailTemplate request)
        {
            if (string.IsNullOrEmpty(request.Name))
            {
                throw new ArgumentException("Name missing.");
            }

            var template = ConfigurationManager.MailTemplates.GetTemplate(request.Name, request.Culture);

            return new GetMailTemplateResponse
            {
                Template = template,
            };
        }

        public SetMailTemplateResponse Any(SetMailTemplate request)
        {
            if (request.Template == null)
            {
                throw new ArgumentNullException("Template");
            }

            ConfigurationManager.MailTemplates.SetMailTemplate(request.Template, request.DbChangeAction);

            return new SetMailTemplateResponse();
        }

        public DeleteMailTemplateResponse Any(DeleteMailTemplate request)
        {
            request.Name.ThrowIfNullOrEmpty();
            ConfigurationManager.MailTemplates.DeleteMailTemplate(request.Name);

            return new DeleteMailTemplateResponse();
        }

        public AllMailVariablesResponse Any(AllMailVariables request)
        {
            var variables = ConfigurationManager.MailTemplates.GetAllVariables(request.Culture);

            return new AllMailVariablesResponse
            {
                Variables = variables,
            };
        }

        public SetMailVariableResponse Any(SetMailVariable request)
        {
            if (request.Variable == null)
            {
                throw new ArgumentNullException("request.Variable");
            }

            ConfigurationManager.MailTemplates.SetMailVariable(request.Variable, request.DbChangeAction);

            return new SetMailVariableResponse();
        }

        public DeleteMailVariableResponse Any(DeleteMailVariable request)
        {
            request.Name.ThrowIfNullOrEmpty();

            ConfigurationManager.MailTemplates.DeleteMailVariable(request.Name);

            return new DeleteMailVariableResponse();
        }

        public GetMailFilesResponse Any(GetMailFiles request)
        {
            request.Name.ThrowIfNullOrEmpty();

            // Export yields the paths of the named mail template's files, which are zipped
            // together. The handler needs at least one path, because the first one names the
            // download.
            var files = ConfigurationManager.MailTemplates.Export(request.Name);
            // Zipping and then Base64-encoding lets binary content travel in the string field
            // Content64. For example, a first path ending in Welcome.html gives FileName Welcome.
            var data = ZipHelper.CreateZipBytes(files);

            return new GetMailFilesResponse
            {
                FileName = Path.GetFileNameWithoutExtension(files[0]),
                Content64 = Convert.ToBase64String(data),
            };
        }

        public PostMailFileResponse Any(PostMailFile request)
        {
            // Both the Base64 content and the target file name must be present, and the content is
            // handed on still encoded.
            request.Content64.ThrowIfNullOrEmpty();
            request.FileName.ThrowIfNullOrEmpty();

            ConfigurationManager.MailTemplates.PutFile(request.FileName, request.Content64, "de-DE");
    
            return new PostMailFileResponse();
        }

        public AllMailFilesResponse Any(AllMailFiles request)
        {
            var fileNames = ConfigurationManager.MailTemplates.GetAllMailFiles();

            return new AllMailFilesResponse
            {
                FileNames = fileNames
            };
        }

        public DeleteMailFileResponse Any(DeleteMailFile request)
        {
            request.Name.ThrowIfNullOrEmpty();

            ConfigurationManager.MailTemplates.DeleteMailFile(request.Name);

            return new DeleteMailFileResponse();
        }

        public AllMailReportsResponse Any(AllMailReports request)
        {
            var reports = ConfigurationManager.ReportTemplates.GetAllReports();

            return new AllMailReportsResponse
            {
                MailReports = reports,
            };
        }

        /// <summary>
        /// The report's HTML is returned as a plain string body instead of a response DTO.
        /// </summary>
        public string Any(GetMailReport request)
        {
            request.Name.ThrowIfNullOrEmpty();

            return ConfigurationManager.ReportTemplates.GetHtmlContent(request.Name, request.Culture);
        }

        public string Any(GetReportPreview request)
        {
            if (string.IsNullOrEmpty(request.Name))
            {
                throw new ArgumentException("Name missing.");
            }

            var template = ConfigurationManager.ReportTemplates.GetHtmlContent(request.Name, request.Culture);
            // loadMailContext is passed as a delegate, so a request with a numeric ContextId can
            // be previewed with a real order's booking data. A null result from it means no order
            // could be used.
            var dataContext = request.CreateDummyMailContext(ConfigurationManager, base.State, loadMailContext);
            // The stored HTML is merged with the context, so the preview shows the report as
            // rendered without sending anything.
            return MailCreator.MergeString(template, dataContext);
        }

        /// <summary>
        /// Renders the mail template with the data of a queued mail (MailId, or the last mail of the template), else
        /// with the sample or order data of the report preview; sends it to MailTo when given.
        /// </summary>
        public string Any(GetMailPreview request)
        {
            if (string.IsNullOrEmpty(request.Name))
            {
                throw new ArgumentException("Name missing.");
            }

            // MailId takes precedence over UseLastMailId, and an unknown MailId throws
            // NotFoundException. UseLastMailId takes the row with the highest Id for this template
            // name, for example 12 out of 7 and 12. It gives null when the template has no mail
            // yet.
            var mail = request.MailId != null
                ? DbContext.Connection.SingleById<SendEmail>(request.MailId) ?? throw new NotFoundException($"Mail {request.MailId} not found.")
                : request.UseLastMailId
                    ? DbContext.Connection.Select(DbContext.Connection.From<SendEmail>().Where(x => x.TemplateName == request.Name).OrderByDescending(x => x.Id).Limit(1)).FirstOrDefault()
                    : null;
            // Without a stored mail, the preview falls back to the same sample or order context
            // that the report preview uses.
            var dataContext = mail != null
                ? DataContextRepository.Get(DbContext, mail)
                : request.CreateDummyMailContext(ConfigurationManager, base.State, loadMailContext);
            // The message is built from request.Name and request.Culture, so even for a stored
            // mail it is that template that gets rendered with the mail's data.
            var message = MailCreator.CreateEmailMessages(DbContext, request.Culture, request.Name, dataContext, !request.IncludeAttachments);

            if (!string.IsNullOrEmpty(request.MailTo))
            {
                // The recipient is overwritten, so a preview of a stored mail reaches only MailTo.
                // The body is returned whether or not a mail was sent.
                message.To = request.MailTo;
                MailSender.Send(message, false);
            }

            return message.Body;
        }

        public SetMailReportResponse Any(SetMailReport request)
        {
            request.Name.ThrowIfNullOrEmpty();
            request.Report.ThrowIfNullOrEmpty();

            ConfigurationManager.ReportTemplates.SetHtmlContent(request.Name, request.Report);

            return new SetMailReportResponse();
        }

        public DeleteMailReportResponse Any(DeleteMailReport request)
        {
            request.Name.ThrowIfNullOrEmpty();
            ConfigurationManager.ReportTemplates.DeleteReport(request.Name);

            return new DeleteMailReportResponse();
        }

        /// <summary>
        /// Builds a booking context from an order when ContextId parses as a long, so "42" loads
        /// order 42. An id of "abc", an empty id, a missing order and an order without a user
        /// account all yield null.
        /// </summary>
        private BookingConfirmationMailContext loadMailContext(ITemplatePreviewRequest request)
        {
            long orderId;
            if (request.ContextId.IsNullOrEmpty() == false &&
                long.TryParse(request.ContextId, out orderId))
            {
                var order = OrderRepository.GetOrder(DbContext, x => x.Id == orderId);
                if (order != null && !order.UserAccountId.IsEmpty())
                {
                    // The account and course details are attached first, so SetUserAccount and
                    // ComputeTotalFees run on the filled order before the notification context is
                    // created from it.
                    order.UserAccount = UserRepository.GetUserAccountById(DbContext, order.UserAccountId);
                    CourseRepository.LoadCourseDetails(DbContext, order);
                    order.SetUserAccount();
                    order.ComputeTotalFees();

                    var mailContext = order.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions);
                    // The institution is taken from the configuration, not from the order.
                    mailContext.Institution = ConfigurationManager.Institution;

                    return mailContext;
                }
            }

            return null;
        }

        public AllReportTemplatesResponse Any(AllReportTemplates request)
        {
            // Reports are listed for UserAccountRole.Admin, which the repository does not narrow to a
            // role, so this list is not narrowed to the calling user's role.
            var templates = ReportRepository.All(DbContext, UserAccountRole.Admin, request.Culture);

            return new AllReportTemplatesResponse
            {
                Templates = templates.ToList(),
            };
        }

        public GetReportTemplateResponse Any(GetReportTemplate request)
        {
            if (string.IsNullOrEmpty(request.ReportId))
            {
                throw new ArgumentException("ReportId missing.");
            }

            // The lookup uses the same Admin role as the list.
            var template = ReportRepository.GetTemplateById(DbContext, UserAccountRole.Admin, request.ReportId);

            return new GetReportTemplateResponse
            {
                Template = template,
            };
        }

        public SetReportTemplateResponse Any(SetReportTemplate request)
        {
            if (request.Template == null)
            {
                throw new ArgumentNullException("request.Template");
            }

            ReportRepository.SetReportTemplate(DbContext, request.Template);

            return new SetReportTemplateResponse();
        }

        public DeleteReportTemplateResponse Any(DeleteReportTemplate request)
        {
            request.ReportId.ThrowIfNullOrEmpty();
            ReportRepository.DeleteReportTemplate(DbContext, request.ReportId);

            return new DeleteReportTemplateResponse();
        }

        public GetReportFilesResponse Any(GetReportFiles request)
        {
            request.ReportId.ThrowIfNullOrEmpty();

            // PrepareExport gathers the report's files for zipping. As with mail files, the first
            // path names the download, so the list must not be empty.
            var files = ReportRepository.PrepareExport(DbContext, request.ReportId);
            var data = ZipHelper.CreateZipBytes(files);

            return new GetReportFilesResponse
            {
                FileName = Path.GetFileNameWithoutExtension(files[0]),
                Content64 = Convert.ToBase64String(data),
            };
        }

        public AllReportFilesResponse Any(AllReportFiles request)
        {
            // The layout files of the culture's report templates, by the name DeleteReportFile takes.
            var templates = ReportRepository.All(DbContext, UserAccountRole.Admin, request.Culture);

            return new AllReportFilesResponse
            {
                Files = templates.Select(x => Path.GetFileName(x.Path)).Distinct().ToList(),
            };
        }

        public PostReportFileResponse Any(PostReportFile request)
        {
            request.Content64.ThrowIfNullOrEmpty();
            request.FileName.ThrowIfNullOrEmpty();

            // ReportId and Culture are passed on unchecked; only the content and the file name are
            // required.
            ReportRepository.ImportReportFile(DbContext, request.ReportId, request.FileName, request.Content64, request.Culture);

            return new PostReportFileResponse();
        }

        public DeleteReportFileResponse Any(DeleteReportFile request)
        {
            request.Name.ThrowIfNullOrEmpty();
            ReportRepository.DeleteReportFile(DbContext, request.Name);

            return new DeleteReportFileResponse();
        }

        public AllScriptsResponse Any(AllScripts request)
        {
            // The null argument is passed as it stands, and each returned container is reduced to
            // its Script for the response.
            var scripts = ConfigurationManager.ScriptRepository.GetAll(null);

            return new AllScriptsResponse
            {
                Scripts = scripts.Safe().Select(x => x.Script).ToList()
            };
        }

        public GetScriptResponse Any(GetScript request)
        {
            request.Name.ThrowIfNullOrEmpty();

            // A missing script surfaces as NotFoundException, which ServiceStack returns as an
            // HTTP 404.
            if (!ConfigurationManager.ScriptRepository.TryGet(request.Name, out ScriptContainer scriptContainer))
            {
                throw new NotFoundException($"Script '{request.Name}' not found.");
            }

            return new GetScriptResponse
            {
                Script = scriptContainer.Script
            };
        }

        public SetScriptResponse Any(SetScript request)
        {
            // Only the request and the script name are checked before Save receives the script
            // together with DbChangeAction.
            request.ThrowIfNull("request");
            request.Script.Name.ThrowIfNullOrEmpty("Script.Name");

            ConfigurationManager.ScriptRepository.Save(request.Script, request.DbChangeAction);

            return new SetScriptResponse();
        }

        public DeleteScriptResponse Any(DeleteScript request)
        {
            request.Name.ThrowIfNullOrEmpty("Name");

            ConfigurationManager.ScriptRepository.DeleteCustomized(request.Name);

            return new DeleteScriptResponse();
        }

        public ResetScriptResponse Any(ResetScript request)
        {
            request.Name.ThrowIfNullOrEmpty("Name");

            // Reset takes the same step as DeleteScript and removes the customized version by
            // name.
            ConfigurationManager.ScriptRepository.DeleteCustomized(request.Name);

            return new ResetScriptResponse();
        }

        #region Validators

        /// <summary>
        /// Rejects a SetConfig whose Configuration is null when ServiceStack's FluentValidation
        /// runs registered validators, before Any(SetConfig) repeats the check.
        /// </summary>
        public class SetConfigValidator : AbstractValidator<SetConfig>
        {
            public SetConfigValidator()
            {
                RuleFor(x => x.Configuration).NotNull();
            }
        }

        #endregion
    }
}
