/*
 * Handles ServiceStack requests to upload, delete, list, fetch and approve exchanged documents,
 * each behind DbFilter and role attributes. Each handler validates the request, applies role and
 * ownership checks, and then delegates storage to DocumentExchangeRepository using the request's
 * DbContext. Around that core, configured audit options add system messages to the internal staff
 * chat. Uploads and approvals build SendEmail objects that go either to NotificationManager under
 * a dotted event key or straight to AsyncEmailService. Approval also evicts the affected course's
 * cached details once the repository has saved the change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface {
    /// <summary>
    /// Repository and mail dependencies are public settable properties, filled by ServiceStack
    /// property injection; none of them is checked for null here.
    /// </summary>
    public class DocumentExchangeService : ServiceBase {
        public IDocumentExchangeRepository DocumentExchangeRepository { get; set; }
        public IChatRepository ChatRepository { get; set; }
        public ICourseRepository CourseRepository { get; set; }
        public IAsyncEmailSender AsyncEmailService { get; set; }
        public ILecturerRepository LecturerRepository { get; set; }
        public IUserAccountRepository UserAccountRepository { get; set; }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Hp, UserAccountRole.Admin, UserAccountRole.User)]
        public UploadDocumentResponse Any(UploadDocument request) {
            request.ThrowIfNull();

            if (!request.OwnerId.IsComplete())
                throw new ArgumentException("OwnerId");

            if (!request.OwnerType.IsIn(OwnerType.Unknown, OwnerType.Lecturer, OwnerType.Attendee))
                throw new NotSupportedException($"Ownertype '{request.OwnerType}' not supported");

            // Rejects callers who hold none of Hp, Admin or Instructor and whose roles are all
            // User, unless the owner type is Attendee. An empty role list also meets both
            // conditions, so such a session may only upload attendee documents.
            if (request.Session.Roles.Any(r => r == UserAccountRole.Hp || r == UserAccountRole.Admin || r == UserAccountRole.Instructor) == false
                && request.Session.Roles.All(r => r == UserAccountRole.User) && request.OwnerType != OwnerType.Attendee)
                throw new AccessViolationException($"Not enough rights to access Ownertype '{request.OwnerType}'.");
            // Any User role ties the owner to the caller, even when the session also holds Hp or
            // Admin. A mismatch, for example caller 5 uploading for owner 7, returns an empty
            // document rather than throwing.
            if (request.Session.Roles.Any(r => r == UserAccountRole.User) && request.Session.UserAccountId != request.OwnerId) {
                log.Warn($"User {request.Session.UserAccountId} tried to upload a document for another user {request.OwnerId}");
                return new UploadDocumentResponse {Document = new DocumentFile()};
            }

            // The document is saved before auditing and mailing, so the attendee mail below can
            // use the stored path, name and group.
            var document = DocumentExchangeRepository.SaveDocument(DbContext, request);

            // The audit message carries the file name and is posted, without email, to the
            // internal staff discussion of the request's context.
            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerCourseActions()) {
                ChatRepository.CreateSystemMessage(DbContext,
                    request.ToSession()?.UserAccountId,
                    message: request.Filename,
                    messageType: "course_document_uploaded",
                    notifyByMail: false,
                    topic: ChatConstants.TopicType.InternalStaffDiscussion,
                    request.ContextId);
            }

            // Lecturer uploads notify only when NotifyByMail is set. The event key appends the
            // group, or general when the group is blank; for example, group contract gives
            // lecturer.document.uploaded.contract.
            if (request.NotifyByMail && request.OwnerType == OwnerType.Lecturer) {
                var account = LecturerRepository.GetLecturerAccountById(DbContext, request.OwnerId);
                var lecturer = account?.GetUserAccountPerson();
                var ctx = new GeneralMailContext() {
                    Subject = $"Kursleitung hat Dokument hochgeladen ({lecturer.Number})",
                    Body = $"Kursleitung: {lecturer.FirstName} {lecturer.LastName} ({lecturer.Number})\r\n" +
                    $"Dokument: {request.Filename}\r\n" +
                    $"Typ: {request.Group ?? "-"}\r\n" +
                    $"Kurs: {(request.ContextId.IsComplete() ? request.ContextId.LocalId : "-")}"
                };
                // The mail's data context id is the caller's account id, falling back to the owner
                // id when there is no session.
                var email = new SendEmail {
                    Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "general.tmpl",
                    DataContext = ctx,
                    DataContextType = typeof(GeneralMailContext),
                    DataContextId = (request.ToSession()?.UserAccountId ?? request.OwnerId).ToInt(),
                    DueDate = DateTime.Now,
                };
                NotificationManager.Notify($"lecturer.document.uploaded.{(string.IsNullOrWhiteSpace(request.Group) ? "general" : request.Group)}", email);
            } else if (request.OwnerType == OwnerType.Attendee) {
                var account = UserAccountRepository.GetUserAccountById(DbContext, request.OwnerId);
                var attendee = account?.GetUserAccountPerson();
                var ctx = new AttachmentGeneralLog {
                    Person = attendee,
                    FilePath = document.FilePath,
                    FileName = document.Filename,
                    Group = string.IsNullOrWhiteSpace(document.Group) ? "-" : document.Group
                };
                var email = new SendEmail {
                    Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "attachment_general_log.tmpl",
                    DataContext = ctx,
                    DataContextType = typeof(AttachmentGeneralLog),
                    DataContextId = (request.ToSession()?.UserAccountId ?? request.OwnerId).ToInt(),
                    DueDate = DateTime.Now,
                };
                NotificationManager.Notify($"attendee.document.uploaded{(string.IsNullOrWhiteSpace(document.Group) ? "" : "."+document.Group)}", email);
            }

            return new UploadDocumentResponse {Document = document};
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Hp, UserAccountRole.Admin, UserAccountRole.User)]
        public DeleteDocumentsResponse Any(DeleteDocuments request) {
            request.ThrowIfNull();

            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerCourseActions()) {
                try {
                    var document = DocumentExchangeRepository.GetFirstDocument(DbContext, request.DocumentIds);
                    // Course-owned documents are audited under that course's topic, and all others
                    // under GlobalId.Empty.
                    if (document.OwnerId.IsCourseId()) {
                        ChatRepository.CreateSystemMessage(DbContext,
                            request.ToSession()?.UserAccountId,
                            message: null,
                            messageType: "course_document_deleted",
                            notifyByMail: false,
                            topic: ChatConstants.TopicType.InternalStaffDiscussion,
                            topicId: document.OwnerId);
                    } else {
                        ChatRepository.CreateSystemMessage(DbContext,
                            request.ToSession()?.UserAccountId,
                            message: null,
                            messageType: "course_document_deleted",
                            notifyByMail: false,
                            topic: ChatConstants.TopicType.InternalStaffDiscussion,
                            topicId: GlobalId.Empty);
                    }


                } catch (Exception e) {
                    log.Error("Audit für ein gelöschtes Dokument hat einen Fehler verursacht.", e);
                }
            }

            // Admins pass null as the owner filter; everyone else passes their own local account
            // id to DeleteDocuments.
            var localId = request.Session.HasRole(UserAccountRole.Admin) ? null : request.Session.UserAccountId.LocalId;
            DocumentExchangeRepository.DeleteDocuments(DbContext, request.DocumentIds, localId);
            return new DeleteDocumentsResponse();
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Hp, UserAccountRole.Admin, UserAccountRole.User)]
        public ListDocumentsResponse Any(ListDocuments request) {
            request.ThrowIfNull();

            if (!request.OwnerId.IsComplete())
                throw new ArgumentException("OwnerId");

            if (!request.OwnerType.IsIn(OwnerType.Unknown, OwnerType.Lecturer, OwnerType.Attendee))
                throw new NotSupportedException($"Ownertype '{request.OwnerType}' not supported");

            // Throws only when the caller holds none of Hp, Admin or User, which includes a
            // session with no roles at all.
            if (request.Session.Roles.All(r => 
                r != UserAccountRole.Hp && r != UserAccountRole.Admin && r != UserAccountRole.User)) 
                throw new AccessViolationException($"Not enough rights to access Ownertype '{request.OwnerType}'.");
            // As with uploads, any User role limits listing to the caller's own documents; a
            // mismatch yields an empty list, not an error.
            if (request.Session.Roles.Any(r => r == UserAccountRole.User ) && request.Session.UserAccountId != request.OwnerId) {
                log.Warn($"User {request.Session.UserAccountId} tried to list documents from user {request.OwnerId}!");
                return new ListDocumentsResponse { Documents = new List<DocumentFile>() };
            }

            // Without Months the repository receives 12, and the caller's roles are passed along
            // as well.
            var result = DocumentExchangeRepository.ListDocuments(DbContext, request.OwnerType, request.OwnerId,
                request.ContextId,
                request.Session.Roles, request.Months.GetValueOrDefault(12), request.Group);
            return new ListDocumentsResponse {Documents = result};
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Hp, UserAccountRole.Admin, UserAccountRole.User)]
        public GetDocumentsResponse Any(GetDocuments request) {
            request.ThrowIfNull();

            if (request.DocumentIds.IsNullOrEmpty())
                throw new ArgumentException("Missing DocumentId(s)");

            // Only the first of the requested documents is fetched and returned, and the ownership
            // check below applies to it alone.
            var document = DocumentExchangeRepository.GetFirstDocument(DbContext, request.DocumentIds);
            // A User asking for a document owned by someone else gets a response with no Document
            // set.
            if (request.Session.Roles.Any(r => r == UserAccountRole.User) && request.Session.UserAccountId != document.OwnerId) {
                log.Warn($"Attendee {request.Session.UserAccountId} tried to get a document ({document.Id} - {document.OwnerId}) they don't own!");
                return new GetDocumentsResponse();
            }
            return new GetDocumentsResponse {Document = document};
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Hp)]
        public ApproveDocumentResponse Any(ApproveDocument request) {
            request.ThrowIfNull();
            if (request.DocumentId.IsEmpty())
                throw new cyvivanConnectArgumentException("Missing DocumentId");
            if (request.OwnerId.IsEmpty())
                throw new cyvivanConnectArgumentException("Missing OwnerId");

            // if audit contract, needs to be beforehand, so the corresponding dependencies doesn't exist yet
            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerContractActions() &&
                !request.ActionParams.IsNullOrEmpty() && request.ActionParams.TryGetValue("CourseId", out var courseIdObj)) {
                try {
                    var document = DocumentExchangeRepository.GetFirstDocument(DbContext, new List<GlobalId>() {request.DocumentId});
                    if (document != null) {
                        // GlobalId.Parse of the stringified parameter may throw; the surrounding
                        // catch logs the error and the approval continues.
                        var courseId = GlobalId.Parse(courseIdObj.ToString());
                        if (courseId.IsCourseId()) {
                            if (request.ActionKind == ApproveDocumentAction.Approve) {
                                ChatRepository.CreateSystemMessage(DbContext,
                                    (request.ToSession()?.UserAccountId ?? request.OwnerId),
                                    message: null,
                                    messageType: "contract_confirmed",
                                    notifyByMail: false,
                                    topic: ChatConstants.TopicType.InternalStaffDiscussion,
                                    courseId);
                            } else if (document != null && request.ActionKind == ApproveDocumentAction.DenyContract) {
                                ChatRepository.CreateSystemMessage(DbContext,
                                    (request.ToSession()?.UserAccountId ?? request.OwnerId),
                                    message: null,
                                    messageType: "contract_rejected",
                                    notifyByMail: false,
                                    topic: ChatConstants.TopicType.InternalStaffDiscussion,
                                    courseId);
                            }
                        }
                    }
                    
                }
                catch (Exception e) {
                    log.Error("Audit für ein gelöschtes Dokument hat einen Fehler verursacht.", e);
                }
            }

            // SaveApproval returns the planning mail data that drives all three follow-ups below:
            // the planning update mail, the lecturer copy and the cache eviction.
            var planningMails = DocumentExchangeRepository.SaveApproval(DbContext, request);

            var planningSettings = ConfigurationManager.Settings.NotificationOptions.CoursePlanningUpdateMailRecipients;
            // Planning mail goes out only if the setting is not None and both Header and Body are
            // non-empty. The same SendEmail is sent directly to HpmMailTo for Hpm or All when an
            // address exists, and is raised as lecturer.contract.update.<ActionKind> for
            // NotificationRecipients or All, so All can produce both.
            if (planningSettings != PlanningUpdateRecipients.None) {
                if (!string.IsNullOrEmpty(planningMails?.Header)) {
                    if (!string.IsNullOrEmpty(planningMails?.Body)) {
                        var planningMailCtx = new GeneralMailContext() {
                            MailTo = planningMails.HpmMailTo,
                            Subject = planningMails.Header,
                            Body = planningMails.Body
                        };
                        var email = new SendEmail {
                            Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                            TemplateName = "general.tmpl",
                            DataContext = planningMailCtx,
                            DataContextType = typeof(GeneralMailContext),
                            DataContextId = (request.ToSession()?.UserAccountId ?? request.OwnerId).ToInt(),
                            DueDate = DateTime.Now
                        };


                        if (!string.IsNullOrEmpty(planningMails.HpmMailTo)
                            && planningSettings.IsIn(PlanningUpdateRecipients.Hpm, PlanningUpdateRecipients.All)) {
                            AsyncEmailService.SendAsync(email);
                        }

                        if (planningSettings.IsIn(PlanningUpdateRecipients.NotificationRecipients, PlanningUpdateRecipients.All) && NotificationManager != null) {
                            NotificationManager.Notify($"lecturer.contract.update.{request.ActionKind.ToString()}", email);
                        }
                    }
                }
            }

            if (planningMails.CanNotifyLecturer) {
                // The lecturer copy also requires the configuration flag; an empty FilePath only
                // logs a warning and sends nothing.
                if (ConfigurationManager.Settings.NotificationOptions.ShouldSendCopyToLecturerOnApproveDocument) {
                    if (string.IsNullOrEmpty(planningMails.FilePath)) {
                        log.Warn($"FilePath is empty! No document was send to lecturer {request.ToSession()?.UserAccountId ?? request.OwnerId}!");
                    } else {
                        
                        // The mail goes to the lecturer account's UserName, with the file name
                        // taken from the last segment of the path.
                        var lecturerAccount = LecturerRepository.GetLecturerAccountById(DbContext, request.OwnerId);
                        var ctx = new LecturerApprovedDocumentMailContext() {
                            MailTo = lecturerAccount.UserName,
                            Lecturer = lecturerAccount.GetUserAccountPerson(),
                            FilePath = planningMails.FilePath,
                            FileName = Path.GetFileName(planningMails.FilePath)
                        };
                        var email = new SendEmail() {
                            Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                            TemplateName = "lecturer_approved_document.tmpl",
                            DataContext = ctx,
                            DataContextType = typeof(LecturerApprovedDocumentMailContext),
                            DataContextId = (request.ToSession()?.UserAccountId ?? request.OwnerId).ToInt(),
                            DueDate = DateTime.Now
                        };
                        AsyncEmailService.SendAsync(email);
                    }
                }
            }

            // Removing the cached CourseDetails entry for the course makes the next read load it
            // again with the approval applied.
            if (!String.IsNullOrEmpty(planningMails?.CourseId.LocalId)) {
                string courseCacheId = IdUtils.CreateUrn<CourseDetails>(planningMails.CourseId.LocalId);
                Cache.Remove(courseCacheId);
            }
            
            return new ApproveDocumentResponse();
        }
    }
}
