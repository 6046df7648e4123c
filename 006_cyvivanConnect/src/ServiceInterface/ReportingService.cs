/*
 * Exposes four report requests: listing report templates, fetching one template, printing an admin
 * report, and printing a lecturer's own report. Each request resolves a template through
 * ReportRepository for a role. The print paths then pull data through DataProvider, render it into
 * a temporary file with ReportCreator, and return the file as Base64 along with the chosen format.
 * Lecturer printing also checks the course's report constraints and reuses a stored contract when
 * there is one. When it does render a new contract, it calls PrePostProcessor before and after
 * rendering and may archive the file through DocumentsRepository.
 */
using ServiceStack;
using System;
using System.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public class ReportingService : ServiceBase
    {
        public IReportRepository ReportRepository { get; set; }

        public IReportDataProvider DataProvider { get; set; }

        public IReportCreator ReportCreator { get; set; }

        public IReportPostProcessor PrePostProcessor { get; set; }

        public ICourseRepository CourseRepository { get; set; }

        public IDocumentExchangeRepository DocumentsRepository { get; set; }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Admin, UserAccountRole.Lecturer, RequireMfaAuthentication = false)]
        public GetAvailableReportsResponse Any(GetAvailableReports request)
        {
            // An unset role, or one the caller does not hold, falls back to the first session role,
            // so a caller holding several roles only sees that role's templates unless it names one.
            if ((request.Role == UserAccountRole.None || !request.Session.HasRole(request.Role)) && !request.Session.Roles.IsNullOrEmpty())
                request.Role = request.Session.Roles[0];

            return new GetAvailableReportsResponse
            {
                Reports = ReportRepository.All(DbContext, request.Role, "de-DE").Select(x => x.ToReport()).ToList()
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Admin, UserAccountRole.Lecturer, RequireMfaAuthentication = false)]
        public GetReportResponse Any(GetReport request)
        {
            request.ReportId.ThrowIfNullOrEmpty();

            // This applies the same role fallback as the list request, so the template lookup
            // below runs with a role the session actually holds whenever it has any.
            if ((request.Role == UserAccountRole.None || !request.Session.HasRole(request.Role)) && !request.Session.Roles.IsNullOrEmpty())
                request.Role = request.Session.Roles[0];

            var template = ReportRepository.GetTemplateById(DbContext, request.Role, request.ReportId);
            // A template is looked up with both the role and the id, so this throws both for an
            // unknown id and for a template that role cannot see.
            template.ThrowIfNull();

            return new GetReportResponse()
            {
                Report = template.ToReport()
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Admin, RequireMfaAuthentication = false)]
        public PrintReportResponse Any(PrintReport request)
        {
            // Checks
            request.Report.ThrowIfNull();
            // At least one filter is required, so a print request can never run the template query
            // unfiltered.
            request.Report.Id.ThrowIfNullOrEmpty();

            if (request.Report.Filters.IsNullOrEmpty())
                throw new ArgumentException("You must specify at least one filter criterion!");

            // Determine report output target format (from report definition since this should be fix):
            var template = ReportRepository.GetTemplateById(DbContext, UserAccountRole.Admin, request.Report.Id);
            // The template is always looked up as Admin, which matches the only role this request
            // accepts.
            if (template == null)
                throw new UnauthorizedException($"Role '{UserAccountRole.Admin}' is not allowed to access report '{request.Report.Id}'.");

            // Fill Ids and names from lookup (only filters defined by the report template are accepted)
            foreach (ReportFilter reqFilter in request.Report.Filters)
            {
                // A non-empty request Id is matched against template filter Ids, ignoring case.
                // Only when the Id is empty does a non-blank Name match template filter Names. For
                // example, {Id = null, Name = "course"} matches a template filter named "Course".
                // Any filter that matches nothing rejects the whole request.
                if (!template.Filters.TryGetFirstOrDefault(
                        x => (!reqFilter.Id.IsNullOrEmpty() && reqFilter.Id.EqualsIgnoreCase(x.Id)) ||
                             (reqFilter.Id.IsNullOrEmpty() && !string.IsNullOrWhiteSpace(reqFilter.Name) && reqFilter.Name.EqualsIgnoreCase(x.Name)),
                        out var dbFilter))
                    throw new ArgumentException($"Unknown filter criterion '{reqFilter.Name ?? reqFilter.Id}' for report '{request.Report.Id}'.");

                // The request filter is overwritten with the template's own Id and Name spelling,
                // so DataProvider receives canonical filters instead of whatever casing the caller
                // sent.
                reqFilter.Id = dbFilter.Id;
                reqFilter.Name = dbFilter.Name;
            }

            // Get target format
            var mimeType = template.EvalExportTargetFormat(request.OutputType);

            // Gather data from DB
            using (var data = DataProvider.GetDataFromDb(DbContext, template, request.Report.Filters, null, UserAccountRole.Admin, null))
            {
                // The response is built inside this block, so the rendered file is read into
                // Base64 before the temporary file is disposed.
                using (var tempFile = new TempFile(mimeType.Extension))
                {
                    string outputFile = tempFile.Path;
                    ReportCreator.CreateReport(template, data, mimeType.Format, outputFile);

                    return new PrintReportResponse
                    {
                        Data = PathHelper.FileToBase64(outputFile),
                        OutputType = mimeType.Format,
                        ApprovalRequired = template.RequiresApproval()
                    };
                }
            }
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Lecturer, RequireMfaAuthentication = false)]
        public PrintReportResponse Any(PrintLecturerReport request)
        {
            request.ReportId.ThrowIfNullOrEmpty(nameof(request.ReportId));

            // An empty UserAccountId defaults to the caller's account. Any other account is
            // rejected below, so a lecturer can only print their own reports.
            if (request.UserAccountId.IsEmpty())
                request.UserAccountId = request.Session.UserAccountId;

            // Just to check if the user has access rights
            if (request.UserAccountId != request.Session.UserAccountId)
                throw new UnauthorizedException();

            var report = ReportRepository.GetTemplateById(DbContext, UserAccountRole.Lecturer, request.ReportId);
            if (report == null)
                throw new NotFoundException("Report not found: " + request.ReportId);

            // When the template needs a course and none is given, the ThrowIfNullOrEmpty check on
            // the empty LocalId raises the error.
            if (report.CourseIdRequired() && request.CourseId.IsEmpty())
                request.CourseId.LocalId.ThrowIfNullOrEmpty(nameof(request.CourseId));

            // Course report constraints act as a block list. The first constraint that names this
            // report id (ignoring case), or carries a tag the report has, aborts the request with
            // that constraint's code and message.
            if (request.CourseId.IsComplete())
            {
                // Check that report is allowed
                if (CourseRepository.GetCourseDetails(DbContext, request.CourseId.LocalId)
                        .ReportConstraints.TryGetFirstOrDefault(
                            cnstr => (!cnstr.ReportId.IsNullOrWhiteSpace() &&
                                      request.ReportId.EqualsIgnoreCase(cnstr.ReportId)) ||
                                     (!cnstr.ReportTag.IsNullOrWhiteSpace() &&
                                      report.Tags.Safe().Contains(cnstr.ReportTag)), out var constraint))
                    throw new cyvivanConnectException(constraint.ErrorCode, constraint.ErrorMessage);
            }

            // Saved report for that lecturer and that filter (course)?
            if (report.IsContract() && DocumentsRepository.CheckForExistingContract(DbContext, report, request.CourseId, request.UserAccountId) is string documentPath)
            {
                // The stored contract is returned unchanged; the evaluated format only supplies
                // the OutputType reported with it.
                var existingFile = report.EvalExportTargetFormat(request.OutputType);

                return new PrintReportResponse
                {
                    Data = PathHelper.FileToBase64(documentPath),
                    OutputType = existingFile.Format,
                    ApprovalRequired = report.RequiresApproval()
                };
            }

            // Otherwise create new output from db data
            using (var data = DataProvider.GetDataForLecturerFromDb(DbContext, report, request.CourseId.LocalId, request.UserAccountId))
            {
                var mimeType = report.EvalExportTargetFormat(request.OutputType);

                using (var tempFile = new TempFile(mimeType.Extension))
                {
                    string outputFile = tempFile.Path;

                    // When contract: assign a new contract number
                    if (report.IsContract() && report.RequiresContractNumber())
                        PrePostProcessor.PrepareLecturerContract(DbContext, report, data, request.CourseId, request.UserAccountId);

                    // Create report
                    ReportCreator.CreateReport(report, data, mimeType.Format, outputFile);

                    // The file is encoded before post-processing and archiving, so the returned
                    // bytes are exactly the file that gets archived.
                    var response = new PrintReportResponse
                    {
                        Data = PathHelper.FileToBase64(outputFile),
                        OutputType = mimeType.Format,
                        ApprovalRequired = report.RequiresApproval()
                    };

                    // When contract: Set the contract number into the lecturer data record in the database
                    if (report.IsContract())
                        PrePostProcessor.PostProcessLecturerContract(DbContext, report, data, request.CourseId, request.UserAccountId);

                    // Archive if required:
                    if (report.RequiresArchival())
                        response.DocumentId = DocumentsRepository.SaveLecturerDocument(DbContext, report, request.CourseId, request.UserAccountId, outputFile, report.RequiresApproval());

                    return response;
                }
            }
        }
    }
}
