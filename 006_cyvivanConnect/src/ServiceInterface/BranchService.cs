/*
 * Exposes branch-staff service endpoints for searching courses and people, managing lecturers,
 * contracts and planning state, and exchanging cooperation-course data with a remote system. Each
 * public Any overload handles one request type and works against the shared DbContext through
 * repositories injected in the constructor or set through properties. Several staff actions are
 * followed by a system chat message, but only when the matching audit setting is enabled. The
 * cooperation endpoints form a round trip: local registrations are exported, and remote
 * registration and course changes are imported, each over a message-queue RPC through
 * _exportMessageFactory. Remote failures are logged and turned into a null response rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BranchService : ServiceBase
    {
        /// <summary>
        /// Used only by the attendee query, to fetch self-enrollment tokens for attendees whose
        /// usernames are disputed.
        /// </summary>
        private readonly MoodleHelper _moodleHelper;

        /// <summary>
        /// The repository properties have private setters, so they are assigned inside this class
        /// only.
        /// </summary>
        public IBookingRepository _bookingRepository { get; private set; }
        public IBranchRepository _branchRepository { get; private set; }
        public IUserAccountRepository _userAccountRepository { get; private set; }
        public ILecturerRepository _lecturerRepository { get; private set; }
        public ICourseRepository _courseRepository { get; private set; }
        public IChatRepository _chatRepository { get; private set; }
        /// <summary>
        /// These two have public setters, so they can be set after construction; both export
        /// helpers throw if _exportMessageFactory is null when they run.
        /// </summary>
        public IAsyncEmailSender _asyncEmailService { get; set; }
        public IExportMessageFactory _exportMessageFactory { get; set; }

        public BranchService(IBookingRepository BookingRepository, IBranchRepository BranchRepository,
                IUserAccountRepository UserAccountRepository, ICourseRepository CourseRepository, 
                MoodleHelper moodleHelper)
        {
            log.Debug("BranchService created.");
            this._bookingRepository = BookingRepository;
            this._branchRepository = BranchRepository;
            this._userAccountRepository = UserAccountRepository;
            this._courseRepository = CourseRepository;
            this._moodleHelper = moodleHelper;
        }

        /* Generic Course Search */
        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public SearchCoursesResponse Any(SearchCourses req)
        {
            // The page size defaults to 20, and PageNumber defaults to 0 and is zero-based. A null
            // candidate list gives TotalElements 0, so the paging block is skipped and Skip is
            // never called on null.
            var candidates = this._courseRepository.GetCourseCandidates(DbContext, req);
            var res = new SearchCoursesResponse()
            {
                TotalElements = candidates?.Count ?? 0,
                PageNumber = req.PageNumber.GetValueOrDefault(0),
                PageSize = req.PageSize.GetValueOrDefault(20)
            };
            // Example: PageSize 20 and PageNumber 2 give skip 40. With 45 candidates, Content
            // holds the last 5 and Elements is 5. With 40 or fewer candidates, Content and
            // Elements keep their defaults.
            var skip = res.PageSize * res.PageNumber;
            if (skip < res?.TotalElements)
            {
                res.Content = candidates
                                .Skip(skip)
                                .Take(res.PageSize)
                                .ToList();
                res.Elements = res.Content.Count;
            }
            return res;
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public SearchPersonsResponse Any(SearchPersons req)
        {
            // PersonSearchMode.Branch selects the branch variant of the person search. The paging
            // rules match the course search, but the result is projected to each candidate's
            // Person.
            var candidates = _userAccountRepository.GetPersonCandidates(DbContext, req, PersonSearchMode.Branch);
            var res = new SearchPersonsResponse()
            {
                TotalElements = candidates.Count,
                PageNumber = req.PageNumber.GetValueOrDefault(0),
                PageSize = req.PageSize.GetValueOrDefault(20)
            };
            var skip = res.PageSize * res.PageNumber;
            if (skip < res?.TotalElements)
            {
                res.Content = candidates
                    .Skip(skip)
                    .Take(res.PageSize)
                    .Select(x => x.Person)
                    .ToList();
                res.Elements = res.Content.Count;
            }
            return res;
        }

        /// <summary>
        /// Create a new person
        /// </summary>
        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public CreatePersonResponse Any(CreatePerson request)
        {
            // Both the request and its Person must be present, and first and last name must be
            // non-empty. Otherwise the call throws before anything is written.
            request.ThrowIfNull();
            request.Person.ThrowIfNull();

            if (String.IsNullOrEmpty(request.Person.FirstName)) throw new ArgumentException("Vorname fehlt.");
            if (String.IsNullOrEmpty(request.Person.LastName)) throw new ArgumentException("Nachname fehlt.");

            // The local id of the caller's user account is passed along with the new person. If
            // there is no session, null is passed instead.
            var res = _userAccountRepository.CreatePerson(DbContext, request.Person, request.Session?.UserAccountId.LocalId);

            // An audit message is written only when the repository returned a person and staff
            // attendee auditing is on. It names the person and their local id.
            if (res != null && ConfigurationManager.Settings.AuditOptions.ShouldAuditStaffAttendeeActions())
            {
                _chatRepository.CreateSystemMessage(DbContext, res.Id, res.FirstName + " " + res.LastName + " (Nr: " + res.Id.LocalId + ") wurde angelegt",
                    "staff_attendee_created", false, "InternalTownSquare", GlobalId.Empty);
            }
            return new CreatePersonResponse() { Person = res };
        }


        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public UpdateCourseDetailsResponse Any(UpdateCourseDetails request)
        {
            request.ThrowIfNull();
            request.Course.ThrowIfNull();

            // The course is written first and then read back by its local id, so the response and
            // the audit check see the stored state and not the request data.
            _courseRepository.UpdateCourseDetails(DbContext, request);

            var course = _courseRepository.GetCourseDetails(DbContext, request.Course.GlobalId.LocalId);
            // A null result from the read-back skips the audit message, and the response then
            // carries a null Course.
            if (course != null && ConfigurationManager.Settings.AuditOptions.ShouldAuditStaffCourseActions())
            {
                _chatRepository.CreateSystemMessage(DbContext, request.Session?.UserAccountId, null,
                    "staff_course_updated", false, "InternalStaffDiscussion", course.GlobalId);
            }

            return new UpdateCourseDetailsResponse { Course = course };
        }

        /* Lecturer Search */
        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public SearchLecturersResponse Any(SearchLecturers request)
        {
            request.ThrowIfNull();

            // The last name, first name and lecturer id from the request are all passed to the
            // repository as filters. The response is whatever list it returns.
            var lecturers = this._branchRepository.FindLecturers(DbContext, request.Lastname, request.Firstname, request.LecturerId);
            return new SearchLecturersResponse()
            {
                Lecturers = lecturers
            };
        }


        /* Lecturer Assignment */
        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public AssignLecturerToCourseResponse Any(AssignLecturerToCourse request)
        {
            request.ThrowIfNull();
            // Both ids must be non-empty before the assignment runs. The audit entry that follows
            // is linked to the course, not the lecturer.
            if (request.LecturerId.IsEmpty()) throw new cyvivanConnectArgumentException("LecturerId wurde nicht übergeben");
            if (request.CourseId.IsEmpty()) throw new cyvivanConnectArgumentException("CourseId wurde nicht übergeben");

            _branchRepository.AssignLecturerToCourse(DbContext, request.CourseId, request.LecturerId);

            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditStaffCourseActions())
            {
                _chatRepository.CreateSystemMessage(DbContext, request.Session?.UserAccountId, null,
                    "staff_course_lecturer_assigned", false, "InternalStaffDiscussion", request.CourseId);
            }

            return new AssignLecturerToCourseResponse();
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public GetCoursePlanningStateResponse Any(GetCoursePlanningState request)
        {
            request.ThrowIfNull();
            // This is a read-only lookup that needs a non-empty CourseId.
            if (request.CourseId.IsEmpty()) throw new cyvivanConnectArgumentException("CourseId wurde nicht übergeben");

            var state = _courseRepository.GetCoursePlanningState(DbContext, request.CourseId);
            return new GetCoursePlanningStateResponse() { PlanningState = state };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch, UserAccountRole.User)]
        public GetCourseAttendeesResponse Any(GetCourseAttendees request)
        {
            request.ThrowIfNull();
            if (request.CourseIds.IsEmpty()) throw new cyvivanConnectArgumentException("CourseId wurde nicht übergeben");

            // The repository builds the whole response. The steps below only add to it.
            var res = _userAccountRepository.GetCourseAttendees(DbContext, request.CourseIds);

            //Ermittle SelfEnrollmentToken für Teilnehmer mit doppelten usernames
            if (res.AttendeeData.Safe().Any(p => p.UsernameDisputed.GetValueOrDefault()))
            {
                // The return value is ignored, so the helper's work is applied to res itself. It
                // runs only when at least one attendee has UsernameDisputed set to true.
                _moodleHelper.GetSelfEnrollmentTokens(DbContext, res);
            }

            if (request.IncludeLecturer)
            {
                // This depends on AttendeeContainers from the attendee query above, so it must
                // stay after that call.
                res.LecturerData = _lecturerRepository.GetCourseLecturers(DbContext, res.AttendeeContainers);
            }



            return res;
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch, UserAccountRole.User)]
        public SetBulkDynamicDataResponse Any(SetBulkDynamicData request)
        {
            request.ThrowIfNull();
            // An empty or null batch is rejected. Otherwise the repository returns the entries it
            // could not store, which are passed back to the caller instead of being thrown.
            if (request.DynamicAttendeeData.IsNullOrEmpty()) throw new cyvivanConnectArgumentException("Es wurden keine Daten zum speichern übergeben.");

            var errors = _bookingRepository.BulkSetAttendeeDynamicData(DbContext, request.DynamicAttendeeData);

            return new SetBulkDynamicDataResponse() { ErroneousAttendeeData = errors };
        }


        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch, UserAccountRole.User)]
        public GetCourseLecturerContractsResponse Any(GetCourseLecturerContracts request)
        {
            // The request's fields are not used; every contract the repository returns is
            // included.
            var contracts = _branchRepository.GetCourseLecturerContracts(DbContext);
            var res = new GetCourseLecturerContractsResponse();
            // If there are no contracts, the response is returned with Contracts, LecturerData and
            // CourseData left unset.
            if (!contracts.IsNullOrEmpty())
            {
                res.Contracts = contracts;
                // One lookup runs for each distinct lecturer. Example: contracts for lecturers A,
                // A and B give two lookups, in order A then B.
                res.LecturerData =
                    res.Contracts.Select(c => c.LecturerId)
                    .Distinct()
                    .Select(lId => this._lecturerRepository.GetLecturerAccountById(DbContext, lId))
                    .ToList();
                // Course details are fetched in a single call for the distinct course local ids of
                // all contracts.
                res.CourseData = _courseRepository.GetCourseDetails(DbContext,
                                    res.Contracts.Select(c => c.CourseId.LocalId).Distinct().ToList());
            }
            return res;
        }



        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch, UserAccountRole.User)]
        public ReleaseCourseLecturerContractsResponse Any(ReleaseCourseLecturerContracts request)
        {
            request.ThrowIfNull();
            // At least one assignment id is required. The caller's account id is dereferenced from
            // Session, so a session must be present.
            request.LecturerAssignmentIds.ThrowIfNullOrEmpty();

            _branchRepository.ReleaseCourseLecturerContracts(DbContext, request.LecturerAssignmentIds, request.Session.UserAccountId);

            return new ReleaseCourseLecturerContractsResponse();
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch, UserAccountRole.User)]
        public ReviewCourseLecturerContractResponse Any(ReviewCourseLecturerContract request)
        {
            request.ThrowIfNull();
            // A non-empty Reason is required because it is stored with the review and becomes the
            // body of the notification mail.
            request.Reason.ThrowIfNullOrEmpty();

            _branchRepository.ReviewCourseLecturerContract(DbContext, request.LecturerAssignmentId, request.Reason);

            // The review is saved first. The mail is only attempted when a recipient address is
            // configured and the assignment can be found again.
            var recipient = ConfigurationManager.Settings.NotificationOptions.LecturerContractReviewRecipient;
            if (!string.IsNullOrWhiteSpace(recipient))
            {
                // This repository call takes string ids, so the single assignment id is converted
                // and wrapped in a one-item list.
                var a = _courseRepository.GetLecturerAssignments(DbContext,
                    new List<string> { request.LecturerAssignmentId.ToString() }).FirstOrDefault();
                if (a != null)
                {
                    var course = _courseRepository.GetCourseDetails(DbContext, a.CourseId.LocalId);
                    var l = _lecturerRepository.GetCourseLecturersByIds(DbContext, new List<GlobalId>{a.LecturerId}).FirstOrDefault();
                    // The staff person is looked up from the caller's session. Their name is read
                    // with null-conditional access, so a missing staff record leaves blank name
                    // parts in the body.
                    var staff = _branchRepository.GetStafferPerson(DbContext, request.Session.UserAccountId);


                    var ctx = new GeneralMailContext
                    {
                        MailTo = recipient,
                        Subject = "Prüfen: Vertrag von " + l.FirstName + " " + l.LastName + " zu Kurs " + course.CourseNumber,
                        Body = "Zum Vertrag von " + l.FirstName + " " + l.LastName + " zu Kurs " + course.CourseNumber + " wurden von " + staff?.FirstName + " " + staff?.LastName + " folgende Probleme festgestellt:\r\n" + request.Reason
                    };

                    // The mail uses the general template in the default culture with DueDate set
                    // to now. It is keyed by the assignment id and handed to the asynchronous
                    // sender.
                    var mail = new SendEmail()
                    {
                        Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = "general.tmpl",
                        DataContext = ctx,
                        DataContextType = typeof(GeneralMailContext),
                        DataContextId = request.LecturerAssignmentId,
                        DueDate = DateTime.Now
                    };
                    _asyncEmailService.SendAsync(mail);
                }
            }

            return new ReviewCourseLecturerContractResponse();
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public UpdateCoursePlanningStateResponse Any(UpdateCoursePlanningState request)
        {
            request.ThrowIfNull();
            request.PlanningState.ThrowIfNull();
            if (request.CourseId.IsEmpty()) throw new cyvivanConnectArgumentException("CourseId wurde nicht übergeben");

            _courseRepository.UpdateCoursePlanningState(DbContext, request.CourseId, request.PlanningState);
            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditStaffCourseActions())
            {
                _chatRepository.CreateSystemMessage(DbContext, request.Session?.UserAccountId, null,
                    "staff_planning_state_changed", false, "InternalStaffDiscussion", request.CourseId);
            }

            return new UpdateCoursePlanningStateResponse();
        }



        [RequireDbFilter]
        public RequestCooperationCourseResponse Any(RequestCooperationCourse request)
        {
            // VendorName and CourseId must be set, and the course must exist, before the request
            // mail is built.
            request.VendorName.ThrowIfNullOrEmpty();
            request.CourseId.ThrowIfEmpty("Missing CourseId");

            var course = _courseRepository.GetCourseDetails(DbContext, request.CourseId.LocalId);
            course.ThrowIfNull();

            var ctx = new V2GRequestCourseDataContext
            {
                Course = course,
                VendorName = request.VendorName,
                VendorId = request.VendorId,
                Message = request.Message,
            };

            // This mail goes through NotificationManager under the v2g.request.course key rather
            // than through _asyncEmailService. It uses VendorId as its DataContextId.
            var mail = new SendEmail()
            {
                Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "v2g_request_course.tmpl",
                DataContext = ctx,
                DataContextType = typeof(V2GRequestCourseDataContext),
                DataContextId = request.VendorId,
                DueDate = DateTime.Now
            };
            NotificationManager.Notify("v2g.request.course", mail);

            return new RequestCooperationCourseResponse();
        }


        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Branch)]
        public PublishCooperationCourseResponse Any(PublishCooperationCourse request)
        {
            request.CourseId.ThrowIfNull();
            // The repository publishes the course and returns the resulting cooperation
            // participant, which is passed back unchanged.
            var res = _courseRepository.PublishCooperationCourse(DbContext, request.CourseId);

            return new PublishCooperationCourseResponse()
            {
                CooperationParticipant = res
            };
        }

        [RequireDbFilter]
        public ImportCooperationCourseResponse Any(ImportCooperationCourse request)
        {
            // Every field the import relies on is checked up front, so a bad request fails before
            // a course is created.
            request.ThrowIfNull();
            request.Course.ThrowIfNull();
            request.CooperationParticipants.ThrowIfNullOrEmpty();
            request.CourseNumber.ThrowIfNullOrEmpty();
            request.Period.ThrowIfNullOrEmpty();
            request.MasterVendorId.ThrowIfNull();

            // The four-character limit on Period applies only when the target system is the
            // learning portal. Other targets accept any non-empty period.
            if (State.TargetSystemType == TargetSystemEnum.cyvivanLernportal && request.Period.Length > 4)
                throw new ArgumentOutOfRangeException("Periode darf maximal 4 Zeichen lang sein.");

            // The master course id is taken from the incoming course before the local copy is
            // created. Registrations are then processed against this master id, not the new
            // candidate id.
            var masterCourseId = request.Course.GlobalId;

            //Importiere Kurs für candidate
            var candidateCourseId = _courseRepository.CreateCooperationCourse(DbContext, request);
            

            //Importiere Registrierungen in den neuen Kurs für candidate
            _bookingRepository.ProcessExternalCooperationRegistrations(DbContext, masterCourseId, request.CooperationParticipants, false, true);

            // The participation record is read for the newly created candidate course, so it
            // reflects the registrations imported just before.
            var coopRes = _courseRepository.GetCooperationParticipation(DbContext, candidateCourseId);

            return new ImportCooperationCourseResponse()
            {
                CooperationParticipant = coopRes
            };
        }

        [RequireDbFilter]
        public NotifyCooperationCourseChangesResponse Any(NotifyCooperationCourseChanges request)
        {
            // An empty or null id list returns at once without touching the database.
            if (request.CourseIds.IsNullOrEmpty())
            {
                return new NotifyCooperationCourseChangesResponse();
            }

            // This only marks the courses. The Diff import below later asks the repository which
            // cooperation courses are updateable.
            _courseRepository.MarkCooperationCoursesForUpdate(DbContext, request.CourseIds);

            return new NotifyCooperationCourseChangesResponse();

        }


        [WaitForDbRequestFilter]
        public ProcessMasterCourseRegistrationsResponse Any(ProcessMasterCourseRegistrations request)
        {
            request.ThrowIfNull();
            request.CooperationParticipants.ThrowIfNullOrEmpty();
            
            // Participants are grouped by MasterCourseId and processed once per master course,
            // with masterSignup true and skipImportDate true.
            foreach (var g in request.CooperationParticipants.GroupBy(cp => cp.MasterCourseId))
            {
                _bookingRepository.ProcessExternalCooperationRegistrations(DbContext, g.Key, g.ToList(), masterSignup: true, skipImportDate: true);
            }
            
            return new ProcessMasterCourseRegistrationsResponse();
        }


        [RequireDbFilter]
        public ImportUpdatedCooperationCourseRegistrationCountsResponse Any(ImportUpdatedCooperationCourseRegistrationCounts request)
        {
            log.Info("Request ImportUpdatedCooperationCourseRegistrationCountsResponse");
            // Only Diff exports are narrowed here. For any other export type the request is sent
            // to the remote side as it came in.
            if (request != null && request.ExportType == ExportType.Diff)
            {
                if (request.IncludeRegistrations)
                {
                    // The date of the last cooperation import is read into the request, so the
                    // remote side is asked only for registrations since then.
                    request.LastRegistrationImportAt = _branchRepository.GetLastCooperationImportDate(DbContext);
                    log.Info($"ImportUpdatedCooperationCourseRegistrationCountsResponse - Checking for new registrations since '{request.LastRegistrationImportAt}'.");
                }

                if (request.IncludeCourseChanges)
                {
                    request.CourseIds = _courseRepository.GetUpdateableCooperationCourses(DbContext);
                    // If no courses need updating and registrations were not requested, nothing is
                    // left to ask for, and an empty response is returned without an RPC. If
                    // registrations were requested, only the course part is switched off.
                    if (request.CourseIds.IsNullOrEmpty())
                    {
                        if (!request.IncludeRegistrations)
                        {
                            log.Info($"ImportUpdatedCooperationCourseRegistrationCountsResponse - Skip - Found 0 courses to update");
                            return new ImportUpdatedCooperationCourseRegistrationCountsResponse();
                        }
                        else
                        {
                            request.IncludeCourseChanges = false;
                        }
                    }
                    else
                    {
                        log.Info($"ImportUpdatedCooperationCourseRegistrationCountsResponse - Found {request.CourseIds.Count} courses to update");
                    }
                }
            }

            // Null is returned when the factory is missing from the RPC path, the call times out
            // or the call fails. In that case nothing is applied locally and the caller gets null.
            var res = ImportUpdatedExternalCoopParticipants(request);

            if (res != null)
            {
                if (res.CooperationParticipants.IsFilled())
                {
                    log.Info($"ImportUpdatedCooperationCourseRegistrationCountsResponse - Api Resp - Found '{res.CooperationParticipants.Count}' courses with changed registrations.");
                    // Remote registrations are applied per master course, with masterSignup false
                    // and skipImportDate false. This differs from
                    // ProcessMasterCourseRegistrations, which passes true for both.
                    foreach (var g in res.CooperationParticipants.GroupBy(cp => cp.MasterCourseId))
                    {
                        _bookingRepository.ProcessExternalCooperationRegistrations(DbContext, g.Key, g.ToList(), masterSignup: false, skipImportDate: false);
                    }
                }

                if (res.Courses.IsFilled())
                {
                    log.Info($"ImportUpdatedCooperationCourseRegistrationCountsResponse - Api Resp - Found '{res.Courses.Count}' courses with changed data.");
                    // Changed course data from the remote side is applied in one repository call,
                    // after the registrations.
                    _courseRepository.UpdateCooperationCourses(DbContext, res.Courses);
                }
            }
            return res;
        }

        /// <summary>
        /// Sends the import request over RPC and waits for the reply. Errors inside the RPC are
        /// logged and give null, but a missing factory throws to the caller.
        /// </summary>
        private ImportUpdatedCooperationCourseRegistrationCountsResponse ImportUpdatedExternalCoopParticipants(ImportUpdatedCooperationCourseRegistrationCounts request)
        {
            log.Debug("Request new Cooperation Registration Counts...");
            ImportUpdatedCooperationCourseRegistrationCountsResponse response = null;

            using (var swc = new StopWatchContext("CoopRegistrationsImport"))
            {
                // This check is outside the try blocks, so a missing factory ends the whole
                // request instead of being logged.
                _exportMessageFactory.ThrowIfNull("MQ-Server not configured for export.");
                try
                {
                    using (var producer = _exportMessageFactory.CreateProducer())
                    {
                        // The configured upload credentials are written onto the request object
                        // itself before it is sent.
                        request.Username = ConfigurationManager.Settings.ExportOptions.UploadUserName;
                        request.Password = ConfigurationManager.Settings.ExportOptions.UploadPassword;
                        var timeout = 60000; // 60 sec
                        try
                        {
                            // This is an RPC to exchange mx.servicestack with routing key
                            // coop_participants_import. It waits up to 60000 ms and honours the
                            // request's cancellation token.
                            response = producer.Rpc<ImportUpdatedCooperationCourseRegistrationCounts, ImportUpdatedCooperationCourseRegistrationCountsResponse>("mx.servicestack", "coop_participants_import", request, request.CancellationToken, timeout);
                            log.Debug($"Api response received: {response.CooperationParticipants?.Count()}");
                        }
                        catch (TimeoutException)
                        {
                            log.Error("API did not respond in time");
                        }
                        catch (Exception e)
                        {
                            log.Error("Import could not be sent" + e.Message, e);
                        }
                        finally
                        {
                            // Runs on success, timeout and failure alike, so the API timing is
                            // always recorded.
                            swc.Measure("ApiResponse");
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Could not import Request:" + e?.Message, e);
                }
            }
            
            return response;
        }

        [RequireDbFilter]
        public ExportLocalCooperationRegstrationsResponse Any(ExportLocalCooperationRegstrations request)
        {
            // A Full export throws NotSupportedException, so only differential exports of new
            // local registrations are handled.
            if (request != null && request.ExportType == ExportType.Full)
            {
                throw new NotSupportedException("");
            }
            else
            {
                // ExportedParticipants reports how many registrations were found, whether or not
                // the upload then succeeds.
                var newCoopRegistrations = _branchRepository.GetExportCoopRegistrations(DbContext);
                var resp = new ExportLocalCooperationRegstrationsResponse
                {
                    ExportedParticipants = newCoopRegistrations?.Count ?? 0
                };
                if (newCoopRegistrations?.Count > 0)
                {
                    // The registrations found locally are attached to the incoming request, which
                    // is then sent as the RPC payload.
                    request.CooperationParticipants = newCoopRegistrations;
                    var uploadDataResponse = ExportCoopRegistrations(request);
                    resp.ResponseStatus = uploadDataResponse?.ResponseStatus;
                    // UpdateCoopAttendees runs only when the remote side explicitly reports
                    // Success true. A null response, a timeout or a failure skips it and leaves
                    // only ResponseStatus copied.
                    if (uploadDataResponse?.Success == true)
                    {
                        UpdateCoopAttendees(DbContext, newCoopRegistrations);
                    }
                }
                return resp;
            }
        }
        
        /// <summary>
        /// Works like the import helper, but sends to routing key coop_participants_export with a
        /// default cancellation token. It returns null on timeout or error.
        /// </summary>
        private ExportLocalCooperationRegstrationsResponse ExportCoopRegistrations(ExportLocalCooperationRegstrations request)
        {
            log.Debug("Export new Cooperation Registrations...");

            ExportLocalCooperationRegstrationsResponse response = null;

            using (var swc = new StopWatchContext("CoopRegistrationsExport"))
            {
                _exportMessageFactory.ThrowIfNull("MQ-Server not configured for export.");
                try
                {
                    using (var producer = _exportMessageFactory.CreateProducer())
                    {
                        request.Username = ConfigurationManager.Settings.ExportOptions.UploadUserName;
                        request.Password = ConfigurationManager.Settings.ExportOptions.UploadPassword;
                        var timeout = 60000; // 60 sec
                        try
                        {
                            response = producer.Rpc<ExportLocalCooperationRegstrations, ExportLocalCooperationRegstrationsResponse>("mx.servicestack", "coop_participants_export", request, default(System.Threading.CancellationToken), timeout);
                            log.Debug($"Api response success? {response?.Success}");
                        }
                        catch (TimeoutException)
                        {
                            log.Error("API did not respond in time");
                        }
                        catch (Exception e)
                        {
                            log.Error("Import could not be sent" + e.Message, e);
                        }
                        finally
                        {
                            swc.Measure("ApiResponse");
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Could not import Request:" + e?.Message, e);
                }
            }
            return response;
        }


        /// <summary>
        /// Builds an attendee record from a registration and a course id. It uses the course's
        /// local id, converts PersonId with ToInt and narrows RegistrationId with an int cast.
        /// </summary>
        private CooperationCourseAttendee MapToCooperationCourseAttendee(CooperationRegistration reg, GlobalId courseId)
        {
            return new CooperationCourseAttendee
            {
                CourseId = courseId.LocalId,
                PersonId = reg.PersonId.ToInt(),
                RegistrationId = (int)reg.RegistrationId,
                RegistrationLevel = reg.RegistrationLevel
            };
        }
    }
}
